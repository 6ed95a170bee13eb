/*
 * Stores game items in a list of slots capped at size. Put checks CanPut and then either adds to
 * an existing stack or opens a new slot. Only items whose type is Item stack. Other types always
 * take a slot of their own.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace rpg.gameitem
{
    /// <summary>
    /// A fixed number of slots; items of type Item with the same itemID stack in one slot.
    /// </summary>
    public class Backpack
    {
        public class Slot
        {
            public GameItem gameItem;
            /// <summary>
            /// For a non-stacking item this is the amount passed to the Put call that created the
            /// slot.
            /// </summary>
            public int amount;
        }

        [JsonInclude]
        List<Slot> m_slots = new List<Slot>();

        public int size { get; private set; }

        public Backpack(int size)
        {
            this.size = size;
        }

        public bool CanPut(GameItem item, int amount)
        {
            // A zero or negative amount is refused. An item that stacks is accepted even when
            // every slot is used, since it needs no new slot.
            return amount > 0 && (FindStack(item) != null || m_slots.Count < size);
        }

        public bool Put(GameItem item, int amount)
        {
            if (!CanPut(item, amount))
            {
                return false;
            }
            // Looked up a second time so the new amount lands on the same stack CanPut found.
            Slot slot = FindStack(item);
            if (slot == null)
            {
                slot = new Slot { gameItem = item };
                m_slots.Add(slot);
            }
            slot.amount += amount;
            return true;
        }

        public Slot Find(string instanceID)
        {
            // Returns the first slot whose item has that instanceID, or null if there is none.
            return m_slots.Find(s => s.gameItem.instanceID == instanceID);
        }

        Slot FindStack(GameItem item)
        {
            // Weapons, hats, shields and heroes never stack, so a null here makes Put open a new
            // slot.
            if (item.type != GameItem.Type.Item)
            {
                return null;
            }
            return m_slots.Find(s => s.gameItem.itemID == item.itemID);
        }
    }
}
