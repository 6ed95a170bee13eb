namespace rpg.gameitem
{
    public class GameItem
    {
        public string itemID { get; set; }

        public string instanceID { get; set; }

        public bool needSave { get; set; }

        public virtual Type type
        {
            get
            {
                return Type.Item;
            }
        }

        public static implicit operator bool(GameItem gi)
        {
            return gi != null;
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
