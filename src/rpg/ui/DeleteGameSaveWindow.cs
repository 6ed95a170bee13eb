/*
 * Lists each existing save as a slot and deletes one at a time. Init must supply the slot prefab
 * and save source before the window opens, since opening rebuilds the list from them. Pressing a
 * slot reports its index to onDeleteSave, rewires its neighbours' navigation around it and removes
 * it, then either closes the window or selects the first remaining slot.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;

namespace rpg.ui {

   /// <summary>
   /// Lists the saves; a slot hands its save index to onDeleteSave and goes. The window closes
   /// when no save is left.
   /// </summary>
   public class DeleteGameSaveWindow : Window {

      [SerializeField] private RectTransform _Slots;

      public Action< int > onDeleteSave;

      private GameSlot m_slotPrefab;
      private MainMenu.IGameSaves m_saves;

      public void Init( GameSlot slotPrefab, MainMenu.IGameSaves saves ) {
         m_slotPrefab = slotPrefab;
         m_saves = saves;
      }

      protected override void OnOpenWindow() {
         for ( int i = _Slots.childCount - 1; i >= 0; i-- ) {
            ObjectHelper.DestroyImmediate( _Slots.GetChild( i ) );
         }
         for ( int i = 0; i < App.MAX_SAVES; i++ ) {
            var save = m_saves.GetSave( i );
            if ( save == null ) {
               continue;
            }
            // A copy per pass, because the lambda would otherwise capture the shared loop variable
            // and every slot would report App.MAX_SAVES.
            int saveIndex = i;
            Instantiate( m_slotPrefab, _Slots ).Init( save.saveText, i, save.info, save.heroIcon, () => UI_DeleteSave( saveIndex ) );
         }
         if ( _Slots.childCount > 0 ) {
            MainMenu.BuildNavigationForGameSlots( _Slots, null, true );
         }
      }

      public void UI_DeleteSave( int saveIndex ) {
         if ( onDeleteSave != null ) {
            onDeleteSave( saveIndex );
         }
         foreach ( Transform t in _Slots ) {
            var slot = t.GetComponent< GameSlot >();
            if ( slot && slot.saveIndex == saveIndex ) {
               // Navigation is patched while the slot still exists, since FixNavigationOnDelete
               // reads its links.
               NavigationBuilder.FixNavigationOnDelete( slot.button );
               ObjectHelper.DestroyImmediate( t );
               break;
            }
         }
         if ( _Slots.childCount == 0 ) {
            CloseWindow();
         } else {
            UI.Select( _Slots.GetChild( 0 ) );
         }
      }

      public void UI_Close() {
         CloseWindow();
      }

   }

}
