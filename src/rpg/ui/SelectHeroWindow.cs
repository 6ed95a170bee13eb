/*
 * Lists the saved heroes plus a new-hero slot and reports the chosen save index, -1 for new, to
 * onHeroSelected. Init must supply the slot prefab and save source before the list is built.
 * ResetHeroList can leave out saves already taken, and ResetGameSaves lists them all.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;

namespace rpg.ui {

   /// <summary>
   /// Lists the saved heroes and a "new hero" slot; a slot hands its save index (-1 for new) to
   /// onHeroSelected.
   /// </summary>
   public class SelectHeroWindow : Window {

      [SerializeField] private RectTransform _Slots;

      public Action< int > onHeroSelected;
      public Action onCloseWindow;

      private GameSlot m_slotPrefab;
      private MainMenu.IGameSaves m_saves;

      public void Init( GameSlot slotPrefab, MainMenu.IGameSaves saves ) {
         m_slotPrefab = slotPrefab;
         m_saves = saves;
      }

      public void ResetGameSaves() {
         ResetHeroList( null );
      }

      public void ResetHeroList( int[] excludeHeroes ) {
         for ( int i = _Slots.childCount - 1; i >= 0; i-- ) {
            ObjectHelper.DestroyImmediate( _Slots.GetChild( i ) );
         }
         for ( int i = 0; i < App.MAX_SAVES; i++ ) {
            var save = m_saves.GetSave( i );
            // Empty saves and excluded indices get no slot, so with every save excluded only the
            // new-hero slot is left.
            if ( save == null || ( excludeHeroes != null && Array.IndexOf( excludeHeroes, i ) >= 0 ) ) {
               continue;
            }
            // A per-pass copy, so each lambda keeps its own index rather than the shared loop
            // variable.
            int saveIndex = i;
            Instantiate( m_slotPrefab, _Slots ).Init( save.saveText, i, save.info, save.heroIcon, () => Select( saveIndex ) );
         }
         // Always added last, so the list is never empty and navigation can always be built.
         Instantiate( m_slotPrefab, _Slots ).Init( Localization.GetUIText( "new_hero" ), () => Select( -1 ) );
         MainMenu.BuildNavigationForGameSlots( _Slots, null, true );
      }

      public void UI_SelectHero( int saveIndex ) {
         Select( saveIndex );
      }

      private void Select( int saveIndex ) {
         if ( onHeroSelected != null ) {
            onHeroSelected( saveIndex );
         }
      }

      protected override void OnCloseWindow() {
         if ( onCloseWindow != null ) {
            onCloseWindow();
         }
      }

   }

}
