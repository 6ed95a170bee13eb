/*
 * Shows one item's icon and stack count and remembers which slot holds it.
 */
using UnityEngine;
using UnityEngine.UI;
using pellavel.unity;
using rpg.gameitem;

namespace rpg.ui
{
    /// <summary>
    /// An item's icon and stack size, shown in a slot.
    /// </summary>
    public class UIItem : MonoBehaviour
    {
        [SerializeField]
        Image _Icon;
        [SerializeField]
        Text _Amount;

        /// <summary>
        /// Has a public setter so UISlot.SetItem can point an item at its new slot.
        /// </summary>
        public UISlot slot { get; set; }
        public GameItem gameItem { get; private set; }
        public int amount { get; private set; }
        public Sprite icon { get; private set; }

        public void Init(UISlot owner, Hero hero, GameItem gameItem, int amount)
        {
            slot = owner;
            this.gameItem = gameItem;
            this.amount = amount;

            // The icon is loaded by the item's ID from Icons/Items/, and the count is hidden for
            // stacks of one or less.
            icon = ResourceHelper.Load<Sprite>("Icons/Items/" + gameItem.itemID);
            _Icon.sprite = icon;
            _Amount.text = amount.ToString();
            _Amount.gameObject.SetActive(amount > 1);
        }
    }
}
