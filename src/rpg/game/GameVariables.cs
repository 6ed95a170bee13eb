/*
 * Keeps the set of opened level ids and a name-to-value table of quest variables.
 */
using System.Collections.Generic;

namespace rpg.game
{
    /// <summary>
    /// The game's open levels and global quest variables.
    /// </summary>
    public class GameVariables
    {
        HashSet<string> m_openLevels = new HashSet<string>();
        Dictionary<string, object> m_questVariables = new Dictionary<string, object>();

        public bool IsLevelOpen(string levelID)
        {
            return m_openLevels.Contains(levelID);
        }

        public void OpenLevel(string levelID)
        {
            // Opening a level that is already open has no effect.
            m_openLevels.Add(levelID);
        }

        public void SetGlobalQuestVariable(string name, object value)
        {
            // Setting a name again replaces its previous value, of whatever type.
            m_questVariables[name] = value;
        }

        public bool GetGlobalQuestVariable_Bool(string name)
        {
            object value;
            // False when the name is missing or its value is not a bool.
            return m_questVariables.TryGetValue(name, out value) && value is bool && (bool) value;
        }
    }
}
