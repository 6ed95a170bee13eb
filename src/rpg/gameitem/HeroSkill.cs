/*
 * Stores a skill's type, its current level and the hero level needed for each further level.
 * GetNextLevelParams indexes that array by the current level. The public constructor builds the
 * array, and JSON fills it through the private constructor and the included field.
 */
using System.Text.Json.Serialization;

namespace rpg.gameitem
{
    /// <summary>
    /// A hero's skill; level 0 means not learned. Level i + 1 needs levels[i].hero_level.
    /// </summary>
    public class HeroSkill : Hero.ISkill
    {
        public class LevelParams
        {
            public int hero_level;
        }

        [JsonInclude]
        LevelParams[] m_levels;

        /// <summary>
        /// Used only by the JSON serializer, which then sets m_levels and skillType through their
        /// JsonInclude attributes.
        /// </summary>
        [JsonConstructor]
        HeroSkill()
        {
        }

        public HeroSkill(Hero.SkillType skillType, params int[] heroLevels)
        {
            this.skillType = skillType;
            m_levels = new LevelParams[heroLevels.Length];
            for (int i = 0; i < heroLevels.Length; i++)
            {
                // For example, new HeroSkill(t, 2, 5) needs hero level 2 for skill level 1 and
                // hero level 5 for skill level 2.
                m_levels[i] = new LevelParams { hero_level = heroLevels[i] };
            }
        }

        [JsonInclude]
        public Hero.SkillType skillType { get; private set; }

        public int skillLevel { get; set; }

        public bool hasSkill
        {
            get { return skillLevel > 0; }
        }

        public LevelParams GetNextLevelParams()
        {
            // Null once skillLevel reaches the number of levels. With two levels, skillLevel 0
            // gives levels[0], 1 gives levels[1] and 2 gives null.
            return skillLevel < m_levels.Length ? m_levels[skillLevel] : null;
        }
    }
}
