/*
 * Item detail window that shows one item's stats and the actions available for it. SetItem must
 * run before the window opens. It hides every optional widget, turns on the buttons and stats that
 * suit the item's type and slot, builds explicit gamepad navigation between the visible buttons
 * and the quick panel, and sets the control hints. OnOpenWindow then focuses the first visible
 * button. Button clicks call Action callbacks set by the owner. A quick-panel press sends a server
 * event that assigns the item to the hero's quick slot or clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

using rpg.gameitem;
using rpg.game;
using pellavel;

namespace rpg.ui
{
    public class InventoryItemWindow : Window
    {
        [SerializeField]
        Image _ArmorIcon;
        [SerializeField]
        Text _ArmorValue;

        [SerializeField]
        Image _DamageIcon;
        [SerializeField]
        Text _DamageValue;

        [SerializeField]
        Image _ItemIcon;
        [SerializeField]
        Text _ItemName;
        [SerializeField]
        Text _ItemAmount;
        [SerializeField]
        Button _EquipButton;
        [SerializeField]
        Button _UnequipButton;
        [SerializeField]
        Button _DropButton;
        [SerializeField]
        Button _ToChestButton;
        [SerializeField]
        Button _ToInventoryButton;
        [SerializeField]
        Button _UseButton;
        [SerializeField]
        Button _InfoButton;

        [SerializeField]
        Text _Description;

        [SerializeField]
        Text _UseValue;

        [SerializeField]
        GameObject _Heal;
        [SerializeField]
        Slider _HealthBar;
        [SerializeField]
        Text _HealthValue;
        [SerializeField]
        AutoEffect _HealEffectPrefab;

        [SerializeField]
        AudioSource _OpenSound;
        [SerializeField]
        AudioSource _CloseSound;
        [SerializeField]
        AudioSource _SetItemSound;

        [SerializeField]
        Animator _Animator;

        [SerializeField]
        QuickPanel _QuickPanel;

        [SerializeField]
        MessageWindow _InfoWindow;

        /// <summary>
        /// Set by SetItem. For heal-type items, the sign of the item value decides Heal or Poison.
        /// </summary>
        public enum UseType
        {
            None,
            Heal,
            Poison,
            Explosion,
            Trap
        }

        /// <summary>
        /// Stored by SetItem and read later by ShowHeal and OnQuickPanelSlot.
        /// </summary>
        UIItem m_item;
        Hero m_hero;

        /// <summary>
        /// Reused on each SetItem so the hint list is rebuilt without a new list each time.
        /// </summary>
        List<ControlInfo.ControlType> m_infoTypes = new List<ControlInfo.ControlType>(8);

        public UseType useType
        {
            get; private set;
        }

        /// <summary>
        /// True only once animator layer 0 is in state "On", so it follows the open animation and
        /// not just the open call.
        /// </summary>
        public bool active
        {
            get { return _Animator.GetCurrentAnimatorStateInfo(0).IsName("On"); }
        }

        /// <summary>
        /// Set by the owner when a chest is being viewed. It enables the transfer buttons and
        /// suppresses equip buttons for inventory items.
        /// </summary>
        public bool chest
        {
            get; set;
        }

        /// <summary>
        /// Assigned by the owner; each UI_ handler calls its callback only when one is set.
        /// </summary>
        public Action drop;
        public Action use;
        public Action toChest;
        public Action toInventory;
        public Action equip;
        public Action unequip;

        protected override void Awake()
        {
            base.Awake();
            Localization.LocalizeUI(gameObject);

            // The panel is initialised before its press handler is attached.
            _QuickPanel.Init();
            _QuickPanel.onPressItem = OnQuickPanelSlot;
        }

        protected override void OnOpenWindow()
        {
            _Animator.SetBool("display", true);
            _OpenSound.Play();

            // Focus order is equip, unequip, to chest, to inventory, use, then drop. This depends
            // on SetItem having already chosen which buttons are active.
            if(_EquipButton.gameObject.activeSelf)
            {
                UI.Select(_EquipButton.gameObject);
            }
            else if(_UnequipButton.gameObject.activeSelf)
            {
                UI.Select(_UnequipButton.gameObject);
            }
            else if(_ToChestButton.gameObject.activeSelf)
            {
                UI.Select(_ToChestButton.gameObject);
            }
            else if(_ToInventoryButton.gameObject.activeSelf)
            {
                UI.Select(_ToInventoryButton.gameObject);
            }
            else if(_UseButton.gameObject.activeSelf)
            {
                UI.Select(_UseButton.gameObject);
            }
            else if(_DropButton.gameObject.activeSelf)
            {
                UI.Select(_DropButton.gameObject);
            }
            else
            {
                UI.ClearSelection();
            }
        }

        protected override void OnCloseWindow()
        {
            _Animator.SetBool("display", false);
            _CloseSound.Play();
        }

        public void OnUse()
        {
            switch(useType)
            {
                case UseType.Heal:
                {
                    // Only Heal spawns an effect. It is created under this window and then
                    // unparented, keeping its world position but no longer following the window.
                    AutoEffect e = AutoEffect.Create(_HealEffectPrefab, null, transform);
                    if(e)
                    {
                        e.transform.SetParent(null);
                    }
                }
                break;
            }
        }

        /// <summary>
        /// The hero is stored before the widgets are set up because the transfer, equip and heal
        /// logic below all read m_hero.
        /// </summary>
        public void SetItem(UIItem item, Hero hero)
        {
            m_item = item;
            m_hero = hero;

            _QuickPanel.SetHero(hero);

            useType = UseType.None;

            bool isQuestItem = Game.IsQuestItem(item.gameItem);
            bool isInventory = item.slot.slotType == UISlot.SlotType.Inventory;
            bool isChest = item.slot.slotType == UISlot.SlotType.Chest;

            // An item counts as equipped when it sits in the weapon, hat or shield slot.
            bool isEquipped = item.slot.slotType == UISlot.SlotType.Weapon || item.slot.slotType == UISlot.SlotType.Hat || item.slot.slotType == UISlot.SlotType.Shield;

            // True only for the hero's default weapon while it is in an equip slot. Such an item
            // cannot be dropped or unequipped.
            bool isDefaultWeapon = isEquipped && item.gameItem && item.gameItem == hero.defaultWeapon;

            _ItemIcon.sprite = item.icon;

            // Every optional widget is hidden first, so nothing from the previous item stays
            // visible.
            _ArmorIcon.gameObject.SetActive(false);
            _ArmorValue.gameObject.SetActive(false);
            _DamageIcon.gameObject.SetActive(false);
            _DamageValue.gameObject.SetActive(false);
            _Heal.SetActive(false);

            _UseButton.gameObject.SetActive(false);
            _UseValue.gameObject.SetActive(false);

            _EquipButton.gameObject.SetActive(false);
            _UnequipButton.gameObject.SetActive(false);

            // Quest items and the default weapon never show Drop.
            _DropButton.gameObject.SetActive(!isQuestItem && !isDefaultWeapon);

            // To Inventory needs a chest view, an item in a chest slot, and room in the backpack
            // for the whole stack. To Chest works the same way, checking the camp chest instead.
            _ToInventoryButton.gameObject.SetActive(chest && isChest && m_hero.backpack.CanPut(m_item.gameItem, m_item.amount));
            _ToChestButton.gameObject.SetActive(chest && !isChest && m_hero.GetBackpack(Hero.BackpackType.CampChest).CanPut(m_item.gameItem, m_item.amount));

            _QuickPanel.gameObject.SetActive(false);
            
            _ItemName.text = item.gameItem.title;
            _Description.text = item.gameItem.description;

            // The amount label appears only for stacks larger than one.
            _ItemAmount.gameObject.SetActive(item.amount > 1);
            _ItemAmount.text = item.amount.ToString();

            switch(item.gameItem.type)
            {
                case GameItem.Type.Weapon:
                    _DamageIcon.gameObject.SetActive(true);
                    _DamageValue.gameObject.SetActive(true);
                    _DamageValue.text = item.gameItem.asWeapon.weaponParams.damage.ToString();

                    // An item in an equip slot gets only Unequip. An inventory item outside chest
                    // view gets Equip or Unequip, depending on whether the hero currently wears
                    // it.
                    if(isEquipped)
                    {
                        _UnequipButton.gameObject.SetActive(!isDefaultWeapon);
                    }
                    else if(isInventory && !chest)
                    {
                        bool equipped = m_hero.weapon == item.gameItem;
                        _EquipButton.gameObject.SetActive(!equipped);
                        _UnequipButton.gameObject.SetActive(equipped);
                    }
                    break;
                case GameItem.Type.Hat:
                    _ArmorIcon.gameObject.SetActive(true);
                    _ArmorValue.gameObject.SetActive(true);
                    _ArmorValue.text = item.gameItem.asHat.armor.ToString();

                    if(isEquipped)
                    {
                        _UnequipButton.gameObject.SetActive(!isDefaultWeapon);
                    }
                    else if(isInventory && !chest)
                    {
                        bool equipped = m_hero.hat == item.gameItem;
                        _EquipButton.gameObject.SetActive(!equipped);
                        _UnequipButton.gameObject.SetActive(equipped);
                    }
                    break;
                case GameItem.Type.Shield:
                    _ArmorIcon.gameObject.SetActive(true);
                    _ArmorValue.gameObject.SetActive(true);
                    _ArmorValue.text = item.gameItem.asShield.block.ToString();

                    // Unlike weapons, an equipped shield always shows Unequip.
                    if(isEquipped)
                    {
                        _UnequipButton.gameObject.SetActive(true);
                    }
                    else if(isInventory && !chest)
                    {
                        bool equipped = m_hero.shield == item.gameItem;
                        _EquipButton.gameObject.SetActive(!equipped);
                        _UnequipButton.gameObject.SetActive(equipped);
                    }
                    break;
                case GameItem.Type.Item:
                    {
                        Item i = item.gameItem.asItem;
                        switch(i.itemType)
                        {
                            case Item.ItemType.Heal:
                                // ShowHeal also shows the Use button, unless no hero is set.
                                ShowHeal(i.itemValue);
                                // Example: an itemValue of 25 gives Heal, and an itemValue of -10
                                // gives Poison. A value of 0 also gives Poison.
                                useType = i.itemValue > 0 ? UseType.Heal : UseType.Poison;
                                // Only items in the inventory can be put on the quick panel.
                                _QuickPanel.gameObject.SetActive(isInventory);
                                break;
                            case Item.ItemType.Explosion:
                                useType = UseType.Explosion;
                                _UseButton.gameObject.SetActive(true);
                                _QuickPanel.gameObject.SetActive(isInventory);
                                break;
                            case Item.ItemType.Trap:
                                useType = UseType.Trap;
                                _UseButton.gameObject.SetActive(true);
                                _QuickPanel.gameObject.SetActive(isInventory);
                                break;
                        }
                    }
                    break;
            }

            // Priority is to chest, to inventory, equip, then unequip; the first active one
            // becomes the left-hand button in navigation.
            Button transferButton = null;
            if(_ToChestButton.gameObject.activeSelf)
            {
                transferButton = _ToChestButton;
            }
            else if(_ToInventoryButton.gameObject.activeSelf)
            {
                transferButton = _ToInventoryButton;
            }
            else if(_EquipButton.gameObject.activeSelf)
            {
                transferButton = _EquipButton;
            }
            else if(_UnequipButton.gameObject.activeSelf)
            {
                transferButton = _UnequipButton;
            }

            Button actionButton = _UseButton != null ? _UseButton : transferButton;

            Button quickPanelButton = null;

            if(item.gameItem.type == GameItem.Type.Item)
            {
                // The four slots are chained left to right, and each moves up to the action
                // button. This needs at least four quick-panel slots.
                quickPanelButton = _QuickPanel.slots[0].button;
                Button qp2 = _QuickPanel.slots[1].button;
                Button qp3 = _QuickPanel.slots[2].button;
                Button qp4 = _QuickPanel.slots[3].button;

                quickPanelButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = actionButton, selectOnRight = qp2 };
                qp2.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = actionButton, selectOnLeft = quickPanelButton, selectOnRight = qp3 };
                qp3.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = actionButton, selectOnLeft = qp2, selectOnRight = qp4 };
                qp4.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = actionButton, selectOnLeft = qp3 };
            }

            if(transferButton)
            {
                // Down leads to the first quick slot, or nowhere when the item is not an Item.
                // Right leads to Use when it is visible, otherwise to Drop.
                transferButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = quickPanelButton, selectOnRight = _UseButton.gameObject.activeSelf ? _UseButton : _DropButton, selectOnUp = _InfoButton };
            }
            _DropButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = quickPanelButton, selectOnLeft = _UseButton.gameObject.activeSelf ? _UseButton : transferButton, selectOnUp = _InfoButton };
            _UseButton.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = quickPanelButton, selectOnLeft = transferButton, selectOnRight = _DropButton, selectOnUp = _InfoButton };

            // Example: a healing potion in the inventory gives the hints QuickSlots, Apply, Close.
            // A weapon gives only Apply and Close.
            m_infoTypes.Clear();
            if(_QuickPanel.gameObject.activeSelf)
            {
                m_infoTypes.Add(ControlInfo.ControlType.QuickSlots);
            }
            m_infoTypes.Add(ControlInfo.ControlType.Apply);
            m_infoTypes.Add(ControlInfo.ControlType.Close);
            SetControlInfos(m_infoTypes.ToArray());
        }

        /// <summary>
        /// Does nothing until the open animation reaches "On" or while there is no UI input.
        /// Several slot inputs can fire in the same frame.
        /// </summary>
        public void ManualUpdate()
        {
            if(!active || UI.input == null) return;

            if(_QuickPanel.gameObject.activeSelf)
            {
                if(UI.input.quickPanel1.down)
                {
                    _QuickPanel.slots[0].PressButton();
                }
                if(UI.input.quickPanel2.down)
                {
                    _QuickPanel.slots[1].PressButton();
                }
                if(UI.input.quickPanel3.down)
                {
                    _QuickPanel.slots[2].PressButton();
                }
                if(UI.input.quickPanel4.down)
                {
                    _QuickPanel.slots[3].PressButton();
                }
            }
        }

        public void UI_Drop()
        {
            if(drop != null)
            {
                drop();
            }
        }

        public void UI_Equip()
        {
            if(equip != null)
            {
                equip();
            }
        }

        public void UI_Unequip()
        {
            if(unequip != null)
            {
                unequip();
            }
        }

        public void UI_Use()
        {
            if(use != null)
            {
                use();
            }
        }

        public void UI_ToChest()
        {
            if(toChest != null)
            {
                toChest();
            }
        }

        public void UI_ToInventory()
        {
            if(toInventory != null)
            {
                toInventory();
            }
        }

        /// <summary>
        /// Fills the heal preview. The number is hidden when its magnitude is 1000 or more, so 50
        /// shows "50" and 1500 shows nothing. The heal graphic is hidden for poison, and the bar
        /// shows the hero's current uiHealth out of maxHealth.
        /// </summary>
        void ShowHeal(int healValue)
        {
            if(!m_hero) return;

            bool poison = healValue < 0;
            bool showUseValue = Mathf.Abs(healValue) < 1000;

            _UseButton.gameObject.SetActive(true);
            _UseValue.text = healValue.ToString();
            _UseValue.gameObject.SetActive(showUseValue);
            
            _Heal.SetActive(!poison);
            _HealthBar.minValue = 0;
            _HealthBar.maxValue = m_hero.maxHealth;
            _HealthBar.value = m_hero.uiHealth;
            _HealthValue.text = m_hero.uiHealth.ToString();
        }

        void OnQuickPanelSlot(UISlot slot)
        {
            if(!m_hero) return;

            if(_SetItemSound)
            {
                _SetItemSound.Play();
            }

            // The slot index is the position sent to the server and looked up in the hero's quick
            // panel.
            int index = _QuickPanel.GetSlotIndex(slot);

            string id = m_item.gameItem.instanceID;

            // Pressing a slot that already holds this item sends a null id, which clears the slot.
            // Any other press assigns the item there.
            if(m_hero.quickPanel.GetItem(index) == id)
            {
                id = null;
            }

            QHEvents.SendS2S_SetQuickPanelItem(m_hero.instanceID, new QHEvents.SetQuickPanelItemParams { slot = index, entityID = id });
        }
    }
}
