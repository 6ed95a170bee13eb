/*
 * Steps four customisation indices (hair, glasses, mask, body) back and forth and shows each one.
 * UI_Next and UI_Prev pass the part name and a step of 1 or -1 to Step, which updates that index
 * and redraws the view. UI_Done passes the current customisation to customisationComplete, and
 * Reset starts over from a new default customisation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;

namespace rpg.ui {

   /// <summary>
   /// Picks a hero's hair, glasses, mask and body; done hands the picked customisation to
   /// customisationComplete.
   /// </summary>
   public class CustomisationWindow : Window {

      [SerializeField] private Text _Hair;
      [SerializeField] private Text _Glasses;
      [SerializeField] private Text _Mask;
      [SerializeField] private Text _Body;
      [SerializeField] private Button _ButtonDone;
      /// <summary>
      /// How many choices each part has; Step passes these to Math.Repeat as the bound for that
      /// part's index.
      /// </summary>
      [SerializeField] private int _HairCount = 8;
      [SerializeField] private int _GlassesCount = 6;
      [SerializeField] private int _MaskCount = 6;
      [SerializeField] private int _BodyCount = 4;

      public Action< Hero.Customisation > customisationComplete;
      public Action onCloseWindow;

      private Hero.Customisation m_customisation;

      public void Reset() {
         m_customisation = new Hero.Customisation();
         UpdateView();
      }

      protected override void OnOpenWindow() {
         UpdateView();
         UI.Select( _ButtonDone );
      }

      protected override void OnCloseWindow() {
         if ( onCloseWindow != null ) {
            onCloseWindow();
         }
      }

      /// <summary>
      /// Called with the part name as argument; it must be hair, glasses, mask or body to change
      /// anything.
      /// </summary>
      public void UI_Next( string part ) {
         Step( part, 1 );
      }

      public void UI_Prev( string part ) {
         Step( part, -1 );
      }

      public void UI_Done() {
         if ( customisationComplete != null ) {
            customisationComplete( m_customisation );
         }
      }

      /// <summary>
      /// An unknown part name changes nothing, but the view is still redrawn.
      /// </summary>
      private void Step( string part, int step ) {
         switch ( part ) {
            case "hair":
               m_customisation.hair = pellavel.math.Math.Repeat( m_customisation.hair + step, _HairCount );
               break;
            case "glasses":
               m_customisation.glasses = pellavel.math.Math.Repeat( m_customisation.glasses + step, _GlassesCount );
               break;
            case "mask":
               m_customisation.mask = pellavel.math.Math.Repeat( m_customisation.mask + step, _MaskCount );
               break;
            case "body":
               m_customisation.body = pellavel.math.Math.Repeat( m_customisation.body + step, _BodyCount );
               break;
         }
         UpdateView();
      }

      private void UpdateView() {
         // Indices are stored from 0 and shown from 1, so a hair index of 0 reads "1" and 7 reads
         // "8".
         _Hair.text = ( m_customisation.hair + 1 ).ToString();
         _Glasses.text = ( m_customisation.glasses + 1 ).ToString();
         _Mask.text = ( m_customisation.mask + 1 ).ToString();
         _Body.text = ( m_customisation.body + 1 ).ToString();
      }

   }

}
