/*
 * Defines the base game item: an item id, an instance id and a save flag, with a virtual type that
 * each subclass overrides. The JsonDerivedType attributes write a type name with each item, so a
 * GameItem reference is read back as its concrete subclass. Titles, descriptions and the as-casts
 * are computed on read and kept out of JSON.
 */
using System.Text.Json.Serialization;

namespace rpg.gameitem
{
    [JsonDerivedType(typeof(Weapon), "Weapon")]
    [JsonDerivedType(typeof(Hat), "Hat")]
    [JsonDerivedType(typeof(Shield), "Shield")]
    [JsonDerivedType(typeof(Item), "Item")]
    [JsonDerivedType(typeof(Hero), "Hero")]
    public class GameItem
    {
        public string itemID { get; set; }

        public string instanceID { get; set; }

        public bool needSave { get; set; }

        public virtual Type type
        {
            get
            {
                // Plain GameItem instances report Item, the same as the Item subclass reports.
                return Type.Item;
            }
        }

        public static implicit operator bool(GameItem gi)
        {
            // Lets code test an item with if (item), which is false for null, as HeroAvatar does.
            return gi != null;
        }

        [JsonIgnore]
        public string title
        {
            // Uses the itemID itself as the localization key. The description below adds
            // "_description" to it.
            get { return Localization.GetUIText(itemID); }
        }

        [JsonIgnore]
        public string description
        {
            get { return Localization.GetUIText(itemID + "_description"); }
        }

        [JsonIgnore]
        public Weapon asWeapon
        {
            get { return this as Weapon; }
        }

        [JsonIgnore]
        public Hat asHat
        {
            get { return this as Hat; }
        }

        [JsonIgnore]
        public Shield asShield
        {
            get { return this as Shield; }
        }

        [JsonIgnore]
        public Item asItem
        {
            get { return this as Item; }
        }

        public enum Type
        {
            Item,
            Weapon,
            Hat,
            Shield,
            Hero,
        }
    }
}
