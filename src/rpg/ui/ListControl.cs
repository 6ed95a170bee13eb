/*
 * Holds a list of strings and a selected index, clamped to the list, and shows the selected
 * string. Previous, next and horizontal navigation while the control is selected go through Step,
 * which moves one place without wrapping and raises onSelectedIndexChanged only on a real change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   /// <summary>
   /// Picks one of a list of values with previous and next (or left and right while selected);
   /// setting selectedIndex from code only refreshes the shown value.
   /// </summary>
   public class ListControl : MonoBehaviour {

      [SerializeField] private Selectable _Selectable;
      [SerializeField] private Text _Value;
      [SerializeField] private Button _Prev;
      [SerializeField] private Button _Next;

      public Action< int > onSelectedIndexChanged;

      private string[] m_values = new string[0];
      private int m_selectedIndex;

      public Selectable selectable {
         get {
            return _Selectable;
         }
      }

      public bool interactable {
         set {
            _Selectable.interactable = value;
            _Prev.interactable = value;
            _Next.interactable = value;
         }
      }

      public int selectedIndex {
         get {
            return m_selectedIndex;
         }
         set {
            // With three values, 5 becomes 2 and -1 becomes 0; an empty list gives 0 and blank
            // text.
            m_selectedIndex = m_values.Length > 0 ? Mathf.Clamp( value, 0, m_values.Length - 1 ) : 0;
            _Value.text = m_values.Length > 0 ? m_values[m_selectedIndex] : "";
         }
      }

      public void SetValues( string[] values ) {
         m_values = values;
         // Re-applies the current index so it is clamped to the new list and the text is
         // refreshed.
         selectedIndex = m_selectedIndex;
      }

      public static void InitAsDifficulty( ListControl control, rpg.game.GameDifficulty current ) {
         control.SetValues( new string[] {
            Localization.GetUIText( "easy" ),
            Localization.GetUIText( "normal" ),
            Localization.GetUIText( "hard" ),
         } );
         // The enum value is shifted down by one, so a value of 1 picks the first entry, easy.
         control.selectedIndex = (int) current - 1;
      }

      public void UI_Prev() {
         Step( -1 );
      }

      public void UI_Next() {
         Step( 1 );
      }

      private void Update() {
         // Acts only while this control is the selected, interactable one and the navigation input
         // reports down; the sign of x picks the direction.
         if ( UI.input == null || UI.selected != _Selectable || !_Selectable.interactable || !UI.input.uiNavigation.down ) {
            return;
         }
         float x = UI.input.uiNavigation.axes.x;
         if ( x != 0 ) {
            Step( x > 0 ? 1 : -1 );
         }
      }

      private void Step( int step ) {
         int index = Mathf.Clamp( m_selectedIndex + step, 0, Math.Max( 0, m_values.Length - 1 ) );
         // At either end the clamp leaves the index unchanged, so no event fires.
         if ( index == m_selectedIndex ) {
            return;
         }
         selectedIndex = index;
         if ( onSelectedIndexChanged != null ) {
            onSelectedIndexChanged( index );
         }
      }

   }

}
