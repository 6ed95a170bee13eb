namespace rpg.gameitem
{
    public class Hero : GameItem
    {
        public int level { get; set; }

        public Customisation customisation { get; set; }

        public int backpackUpgradeIndex { get; set; }

        /// <summary>
        /// The look picked in the customisation window: an index per layer, from 0.
        /// </summary>
        public struct Customisation
        {
            public int hair;
            public int glasses;
            public int mask;
            public int body;
        }

        public override Type type
        {
            get
            {
                return Type.Hero;
            }
        }

        public enum SkillType
        {
        }

        public enum BackpackType
        {
            Backpack,
            CampChest,
        }

        public enum BackpackSortingType
        {
        }

        public enum PointType
        {
            Health,
            Damage,
            Armor,
            Block,
        }
    }
}
