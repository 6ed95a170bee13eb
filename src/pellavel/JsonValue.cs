/*
 * Holds one item taken from a parsed JSON tree: either a plain array element or a key/value member
 * of an object. The constructor detects the member case; the pair accessors then read the key and
 * the member's value, while the GetValue accessors and GetData read the item itself.
 */
using System.Collections.Generic;

namespace pellavel
{
	public class JsonValue : JsonBase
	{
		public JsonValue( object value )
		{
			m_value = value;

			// A boxed KeyValuePair unboxes into the nullable; any other value gives null, leaving
			// the pair fields at their defaults.
			var pair = value as KeyValuePair<string, object>?;

			if ( pair != null )
			{
				m_pair = pair.Value;
				m_isPair = true;
			}
		}

		public bool isObject
		{
			get { return m_value is Dictionary<string, object>; }
		}

		public bool isArray
		{
			get { return m_value is List<object>; }
		}

		public bool isPair
		{
			get { return m_isPair; }
		}

		/// <summary>
		/// For a pair this returns null, because m_value still holds the whole pair;
		/// GetPairValue_Object reads a member's object value.
		/// </summary>
		public JsonData GetData()
		{
			if ( m_value is Dictionary<string, object> )
				return new JsonData( m_value as Dictionary<string, object> );

			if ( m_value is List<object> )
				return new JsonData( m_value as List<object> );

			return null;
		}

		public bool GetPairKey( out string key )
		{
			key = "";

			if ( !m_isPair )
				return false;

			key = m_pair.Key;

			return true;
		}

		public bool GetPairValue_Int( out int value )
		{
			value = 0;

			return m_isPair && GetInt( m_pair.Value, out value );
		}

		public bool GetPairValue_Float( out float value )
		{
			value = 0;

			return m_isPair && GetFloat( m_pair.Value, out value );
		}

		public bool GetPairValue_String( out string value )
		{
			value = "";

			return m_isPair && GetString( m_pair.Value, out value );
		}

		/// <summary>
		/// No isPair test is needed: outside a pair, m_pair.Value is null and fails the type check.
		/// </summary>
		public bool GetPairValue_Object( out JsonData value )
		{
			if ( m_pair.Value is Dictionary<string, object> )
			{
				value = new JsonData( m_pair.Value as Dictionary<string, object> );
				return true;
			}

			value = null;

			return false;
		}

		public bool GetValue_String( out string value )
		{
			return GetString( m_value, out value );
		}

		public bool GetValue_Float( out float value )
		{
			return GetFloat( m_value, out value );
		}

		private object m_value;
		private KeyValuePair<string, object> m_pair;
		private bool m_isPair;
	}
}
