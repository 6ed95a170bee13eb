/*
 * Wraps a parsed JSON object or array for read-only, typed access. ParseJson hands the text to
 * MiniJSON and keeps the result only when it is a dictionary or list. Each getter looks a field up
 * and returns a fresh value or wrapper, so nested containers are wrapped lazily and share the
 * parsed data. Array elements and object members come out as JsonValue through the two enumerable
 * helpers, which create one per item as iteration reaches it.
 */
using System.Collections.Generic;
using System.Collections;

namespace pellavel
{
	public class JsonData
	{
		/// <summary>
		/// Enumerates a wrapped JSON array, creating a JsonValue per element as it is reached; a
		/// null list gives an empty sequence.
		/// </summary>
		public class ArrayEnum : IEnumerable<JsonValue>
		{
			public IEnumerator<JsonValue> GetEnumerator()
			{
				if ( m_list == null )
					yield break;

				foreach ( var item in m_list )
					yield return new JsonValue( item );
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			internal ArrayEnum( List<object> list )
			{
				m_list = list;
			}

			private List<object> m_list;
		}

		/// <summary>
		/// Enumerates a wrapped JSON object; each yielded JsonValue holds a key/value pair, so
		/// callers read it through the pair accessors.
		/// </summary>
		public class ObjectEnum : IEnumerable<JsonValue>
		{
			public IEnumerator<JsonValue> GetEnumerator()
			{
				if ( m_dictionary == null )
					yield break;

				foreach ( var item in m_dictionary )
					yield return new JsonValue( item );
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			internal ObjectEnum( Dictionary<string, object> dictionary )
			{
				m_dictionary = dictionary;
			}

			private Dictionary<string, object> m_dictionary;
		}

		/// <summary>
		/// Each constructor sets only one backing field, so at most one of isObject and isArray is
		/// true.
		/// </summary>
		public bool isObject
		{
			get { return m_dictionary != null; }
		}

		public bool isArray
		{
			get { return m_list != null; }
		}

		/// <summary>
		/// Returns null for null or empty input, for a null parse result, and for a top-level
		/// scalar such as 42, since only objects and arrays are wrapped.
		/// </summary>
		public static JsonData ParseJson( string json )
		{
			if ( json == null || json.Length == 0 )
				return null;

			object data = MiniJSON.Json.Deserialize( json );

			if ( data == null )
				return null;

			if ( data is Dictionary<string, object> )
				return new JsonData( data as Dictionary<string, object> );

			if ( data is List<object> )
				return new JsonData( data as List<object> );

			return null;
		}

		/// <summary>
		/// Returns a wrapper only when the field holds an object or array; a missing field, a
		/// scalar, or a call on an array wrapper all give null.
		/// </summary>
		public JsonData GetData( string field )
		{
			if ( m_dictionary == null )
				return null;

			object obj;

			if ( !m_dictionary.TryGetValue( field, out obj ) )
				return null;

			if ( obj is Dictionary<string, object> )
				return new JsonData( obj as Dictionary<string, object> );

			if ( obj is List<object> )
				return new JsonData( obj as List<object> );

			return null;
		}

		/// <summary>
		/// When the field exists but is not a string, the out value ends up null rather than empty,
		/// because the as cast fails.
		/// </summary>
		public bool GetString( string field, out string value )
		{
			value = "";

			if ( m_dictionary == null )
				return false;

			object obj;

			if ( !m_dictionary.TryGetValue( field, out obj ) )
				return false;

			value = obj as string;

			return value != null;
		}

		/// <summary>
		/// Only long values match, so a number held as double, such as 3.5, makes this return false
		/// instead of rounding.
		/// </summary>
		public bool GetInt( string field, out int value )
		{
			value = 0;

			if ( m_dictionary == null )
				return false;

			object obj;

			if ( !m_dictionary.TryGetValue( field, out obj ) )
				return false;

			if ( !( obj is long ) )
				return false;

			value = (int)(long)obj;

			return true;
		}

		public bool GetLong( string field, out long value )
		{
			value = 0;

			if ( m_dictionary == null )
				return false;

			object obj;

			if ( !m_dictionary.TryGetValue( field, out obj ) )
				return false;

			if ( !( obj is long ) )
				return false;

			value = (long)obj;

			return true;
		}

		/// <summary>
		/// Only double values match, so a number held as long fails here; GetLong reads those.
		/// </summary>
		public bool GetDouble( string field, out double value )
		{
			value = 0;

			if ( m_dictionary == null )
				return false;

			object obj;

			if ( !m_dictionary.TryGetValue( field, out obj ) )
				return false;

			if ( !( obj is double ) )
				return false;

			value = (double)obj;

			return true;
		}

		public bool GetBool( string field, out bool value )
		{
			value = false;

			if ( m_dictionary == null )
				return false;

			object obj;

			if ( !m_dictionary.TryGetValue( field, out obj ) )
				return false;

			if ( !( obj is bool ) )
				return false;

			value = (bool)obj;

			return true;
		}

		public bool GetObject( string field, out JsonData value )
		{
			value = null;

			if ( m_dictionary == null )
				return false;

			object obj;

			if ( !m_dictionary.TryGetValue( field, out obj ) )
				return false;

			if ( !( obj is Dictionary<string, object> ) )
				return false;

			value = new JsonData( obj as Dictionary<string, object> );

			return true;
		}

		public bool GetArray( string field, out JsonData value )
		{
			value = null;

			if ( m_dictionary == null )
				return false;

			object obj;

			if ( !m_dictionary.TryGetValue( field, out obj ) )
				return false;

			if ( !( obj is List<object> ) )
				return false;

			value = new JsonData( obj as List<object> );

			return true;
		}

		/// <summary>
		/// A negative or too-large index, or a call on an object wrapper, gives false and a null
		/// element.
		/// </summary>
		public bool GetArrayElement( int index, out JsonValue element )
		{
			element = null;

			if ( m_list == null )
				return false;

			if ( index < 0 || index >= m_list.Count )
				return false;

			element = new JsonValue( m_list[ index ] );

			return true;
		}

		/// <summary>
		/// Lets callers write if (data) as a null test; r != null is a reference comparison, since
		/// no equality operator is defined here.
		/// </summary>
		public static implicit operator bool( JsonData r )
		{
			return r != null;
		}

		internal JsonData( Dictionary<string, object> data )
		{
			m_dictionary = data;
		}

		internal JsonData( List<object> data )
		{
			m_list = data;
		}

		/// <summary>
		/// Logs and returns null on an object wrapper, so the result must be checked before
		/// iterating it.
		/// </summary>
		public ArrayEnum GetArrayEmumerator()
		{
			if ( !isArray )
			{
				LOG.Error( "JsonData is not array" );
				return null;
			}

			return new ArrayEnum( m_list );
		}

		public ObjectEnum GetObjectEmumerator()
		{
			if ( !isObject )
			{
				LOG.Error( "JsonData is not object" );
				return null;
			}

			return new ObjectEnum( m_dictionary );
		}

		private Dictionary<string, object> m_dictionary;
		private List<object> m_list;
	}
}
