/*
 * Builds typed, named event properties that can nest into trees, and fans each named event out to
 * every registered statistics backend. EventProperty holds one value of one of four kinds and
 * records which kind it holds. EventPropertyCollection keys single properties and nested
 * collections in one shared name space and refuses a name already used on either side. StatSystem
 * keeps static state, and Init must run first: before it, AddSystem, SendEvent and the pause and
 * quit relays return without doing anything. Backends are called in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace pellavel.stat
{
    /// <summary>
    /// Only the field that matches the constructor's kind is set, and the others keep their
    /// defaults, so read the value through valueType or GetValueAsString.
    /// </summary>
    public class EventProperty
    {
        public enum ValueType
        {
            None = 0,
            String = 1,
            Float = 2,
            Int = 3,
            Bool = 4
        }

        public EventProperty(string name, string value)
        {
            m_name = name;
            m_stringValue = value;
            m_valueType = ValueType.String;
        }

        public EventProperty(string name, float value)
        {
            m_name = name;
            m_floatValue = value;
            m_valueType = ValueType.Float;
        }

        public EventProperty(string name, int value)
        {
            m_name = name;
            m_intValue = value;
            m_valueType = ValueType.Int;
        }

        public EventProperty(string name, bool value)
        {
            m_name = name;
            m_boolValue = value;
            m_valueType = ValueType.Bool;
        }

        public string name { get { return m_name; } }

        public ValueType valueType { get { return m_valueType; } }

        public string stringValue { get { return m_stringValue; } }

        public float floatValue { get { return m_floatValue; } }

        public int intValue { get { return m_intValue; } }

        public bool boolValue { get { return m_boolValue; } }

        /// <summary>
        /// Formats the held value by its kind. Float, int and bool use ToString with the current
        /// culture, so 1.5f may come out as "1,5" under some cultures and true comes out as "True".
        /// None falls to the default branch and gives an empty string.
        /// </summary>
        public string GetValueAsString()
        {
            switch (m_valueType)
            {
                case ValueType.String: return m_stringValue;
                case ValueType.Float: return m_floatValue.ToString();
                case ValueType.Int: return m_intValue.ToString();
                case ValueType.Bool: return m_boolValue.ToString();
                default: return "";
            }
        }

        private string m_name;
        private float m_floatValue;
        private int m_intValue;
        private bool m_boolValue;
        /// <summary>
        /// Starts empty rather than null, so stringValue is non-null even for number and bool
        /// properties.
        /// </summary>
        private string m_stringValue = "";
        private ValueType m_valueType;
    }

    public class EventPropertyCollection
    {
        /// <summary>
        /// A null or empty string value is dropped silently. The number and bool overloads accept
        /// any value and check only the name.
        /// </summary>
        public void AddProperty(string propertyName, string value)
        {
            if (string.IsNullOrEmpty(propertyName) || string.IsNullOrEmpty(value))
                return;
            Add(new EventProperty(propertyName, value));
        }

        public void AddProperty(string propertyName, int value)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;
            Add(new EventProperty(propertyName, value));
        }

        public void AddProperty(string propertyName, float value)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;
            Add(new EventProperty(propertyName, value));
        }

        public void AddProperty(string propertyName, bool value)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;
            Add(new EventProperty(propertyName, value));
        }

        /// <summary>
        /// sub is stored as given, null included, and only if its name is free among both
        /// properties and subproperties.
        /// </summary>
        public void AddSubproperties(string name, EventPropertyCollection sub)
        {
            if (!CheckName(name))
                return;
            m_subproperties.Add(name, sub);
        }

        /// <summary>
        /// The live dictionaries are returned, so entries added through them do not pass through
        /// CheckName.
        /// </summary>
        public Dictionary<string, EventProperty> properties { get { return m_properties; } }

        public Dictionary<string, EventPropertyCollection> subproperties { get { return m_subproperties; } }

        private void Add(EventProperty ep)
        {
            if (!CheckName(ep.name))
                return;
            m_properties.Add(ep.name, ep);
        }

        /// <summary>
        /// A name taken in either dictionary is refused with a logged error. For example, adding
        /// "level" as an int and then as a subcollection keeps only the int. Empty names fail
        /// without a log.
        /// </summary>
        private bool CheckName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            if (m_properties.ContainsKey(name))
            {
                LOG.Error("stat: properties " + name + " already exists");
                return false;
            }
            if (m_subproperties.ContainsKey(name))
            {
                LOG.Error("stat: subproperties " + name + " already exists");
                return false;
            }
            return true;
        }

        private Dictionary<string, EventProperty> m_properties = new Dictionary<string, EventProperty>();
        private Dictionary<string, EventPropertyCollection> m_subproperties = new Dictionary<string, EventPropertyCollection>();
    }

    public static class StatSystem
    {
        public static void Init()
        {
            m_initialized = true;
        }

        /// <summary>
        /// Every backend receives the same pause flag.
        /// </summary>
        public static void OnApplicationPause(bool pause)
        {
            if (!m_initialized)
                return;

            if (pause)
            {
                foreach (IStatisticsSystem s in m_systems)
                    s.OnPause(pause);
            }
            else
            {
                foreach (IStatisticsSystem s in m_systems)
                    s.OnPause(pause);
            }
        }

        internal static void OnApplicationQuit()
        {
            if (!m_initialized)
                return;
            foreach (IStatisticsSystem s in m_systems)
                s.OnQuit();
        }

        /// <summary>
        /// Calls made before Init are dropped without a log, so backends must be added after it.
        /// Contains uses the backend's own equality, and a repeat is logged and ignored.
        /// </summary>
        public static void AddSystem(IStatisticsSystem statSystem)
        {
            if (!m_initialized || statSystem == null)
                return;
            if (m_systems.Contains(statSystem))
            {
                LOG.Error("stat system already exist");
                return;
            }
            m_systems.Add(statSystem);
        }

        public static void SendEvent(string eventName, EventPropertyCollection collection)
        {
            if (!m_initialized)
                return;
            // A null or empty name is logged and not sent.
            if (string.IsNullOrEmpty(eventName))
            {
                LOG.Error("STAT: empty event name");
                return;
            }
            // collection is passed to each backend as is, null included.
            foreach (IStatisticsSystem s in m_systems)
                s.SendEvent(eventName, collection);
        }

        private static List<IStatisticsSystem> m_systems = new List<IStatisticsSystem>();
        private static bool m_initialized = false;
    }
}
