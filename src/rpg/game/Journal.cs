/*
 * Holds journal records: a Speech is one text with a hero flag, and a Conversation keeps speeches
 * in the order they were added.
 */
using System.Collections.Generic;

namespace rpg.game
{
    public class Journal
    {
        public class Speech
        {
            public bool hero { get; private set; }
            public string text { get; private set; }

            public Speech(bool hero, string text)
            {
                this.hero = hero;
                this.text = text;
            }
        }

        public class Conversation
        {
            List<Speech> m_speeches = new List<Speech>();

            /// <summary>
            /// Returns the live list, not a copy, so callers can change it directly.
            /// </summary>
            public IList<Speech> speeches
            {
                get { return m_speeches; }
            }

            public void AddSpeech(Speech speech)
            {
                m_speeches.Add(speech);
            }
        }
    }
}
