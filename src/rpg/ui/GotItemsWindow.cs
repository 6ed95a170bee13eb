/*
 * Dialog variant that lists received items. Each AddItem puts a non-interactable slot holding the
 * item, set up for the first hero, under the slots container, and registers it so the dialog's
 * Clear destroys it.
 */
using UnityEngine;

namespace rpg.ui {
   public class GotItemsWindow : Dialog {

      [SerializeField]
      private Transform _Slots;
      public void AddItem( gameitem.GameItem gameItem, int amount ) {
         UIItem uiItem = ObjectCreator.CreateSlotItem();
         uiItem.Init( null, App.game.firstHero, gameItem, amount );

         UISlot slot = ObjectCreator.CreateSlot();
         slot.transform.SetParent( _Slots, false );
         slot.SetSlotType( UISlot.SlotType.NonInteractable );
         slot.SetItem( uiItem );

         m_toDestroy.Add( slot );
      }

   }

}
