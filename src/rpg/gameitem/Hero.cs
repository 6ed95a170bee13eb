namespace rpg.gameitem
{
    public class Hero : GameItem
    {
        public int level { get; set; }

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
