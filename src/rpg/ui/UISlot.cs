/*
 * A slot that holds at most one UIItem and reports presses of its button through onPress. The slot
 * type decides whether the button is interactable, and SetItem reparents the item under the slot
 * and links it back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui
{
    /// <summary>
    /// A place for one UIItem; its button presses the slot.
    /// </summary>
    public class UISlot : MonoBehaviour
    {
        public enum SlotType
        {
            Inventory,
            Chest,
            Weapon,
            Hat,
            Shield,
            NonInteractable,
        }

        [SerializeField]
        SlotType _SlotType;
        [SerializeField]
        Button _Button;

        public Action<UISlot> onPress;

        public SlotType slotType
        {
            get { return _SlotType; }
        }

        public Button button
        {
            get { return _Button; }
        }

        public UIItem item { get; private set; }

        void Awake()
        {
            // Clicks route through PressButton, so they reach onPress only while the button is
            // interactable and a handler is set.
            _Button.onClick.AddListener(PressButton);
        }

        public void SetSlotType(SlotType type)
        {
            _SlotType = type;
            _Button.interactable = type != SlotType.NonInteractable;
        }

        public void SetItem(UIItem item)
        {
            this.item = item;
            // A null item just clears the reference; the previous item keeps its parent and slot
            // link.
            if(item)
            {
                item.slot = this;
                item.transform.SetParent(transform, false);
            }
        }

        public void PressButton()
        {
            if(_Button.interactable && onPress != null)
            {
                onPress(this);
            }
        }
    }
}
