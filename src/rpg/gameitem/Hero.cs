/*
 * Models a hero as a game item with a level, its look, two backpacks, worn equipment, health and
 * skills. The skill queries look up a HeroSkill by type and compare the hero's level with the
 * level that skill's next step needs.
 */
using System.Collections.Generic;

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
            /// <summary>
            /// As a struct, a new Customisation has every index at 0, the first look for each
            /// layer.
            /// </summary>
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

        public interface ISkill
        {
            SkillType skillType { get; }
            int skillLevel { get; }
            bool hasSkill { get; }
            HeroSkill.LevelParams GetNextLevelParams();
        }

        public const int BACKPACK_SIZE = 24;
        public const int CAMP_CHEST_SIZE = 48;

        public Backpack backpack { get; } = new Backpack(BACKPACK_SIZE);
        public Backpack campChest { get; } = new Backpack(CAMP_CHEST_SIZE);

        public Weapon defaultWeapon { get; set; }
        public Weapon weapon { get; set; }
        public Hat hat { get; set; }
        public Shield shield { get; set; }

        public HeroQuickPanel quickPanel { get; } = new HeroQuickPanel();

        public const int START_HEALTH = 100;

        /// <summary>
        /// Health is a float so fractional damage adds up. maxHealth stays an int.
        /// </summary>
        public float health { get; set; } = START_HEALTH;
        public int maxHealth { get; set; } = START_HEALTH;

        /// <summary>
        /// Health as the UI shows it: any part of a point left counts as a whole point.
        /// </summary>
        public int uiHealth
        {
            // For example, health 0.2 shows as 1 and health 99.0 shows as 99.
            get { return (int) System.Math.Ceiling(health); }
        }

        public List<HeroSkill> skills { get; } = new List<HeroSkill>();
        public List<SkillType> quickSkills { get; } = new List<SkillType>();
        public int skillPoints { get; set; }

        public Backpack GetBackpack(BackpackType type)
        {
            // Every value other than CampChest returns the backpack.
            return type == BackpackType.CampChest ? campChest : backpack;
        }

        public ISkill GetSkill(SkillType type)
        {
            // Returns the first skill of that type, or null if the hero has none.
            return skills.Find(s => s.skillType == type);
        }

        /// <summary>
        /// A skill is available once learned, or once the hero reaches the level its first level needs.
        /// </summary>
        public bool IsSkillAvailable(SkillType type)
        {
            ISkill skill = GetSkill(type);
            // For example, with levels needing 3 and 7, a hero at level 3 can see the unlearned
            // skill. Once it is learned it stays available. A learned skill at its top level has
            // no next level, but hasSkill is already true, so it counts as available.
            return skill != null && (skill.hasSkill || level >= skill.GetNextLevelParams().hero_level);
        }

        public bool CanUpgradeSkill(SkillType type)
        {
            ISkill skill = GetSkill(type);
            HeroSkill.LevelParams next = skill != null ? skill.GetNextLevelParams() : null;
            // Needs an unspent point, a further level to reach and the hero level that level
            // requires.
            return skillPoints > 0 && next != null && level >= next.hero_level;
        }

        public int GetQuickSkillIndex(SkillType type)
        {
            // Returns -1 when the skill is not on the quick panel.
            return quickSkills.IndexOf(type);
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
