/*
 * Emits JSON text into one growing string while a stack of open containers checks each call
 * against its context. Begin calls and the WritePair_Object, WritePair_Array and
 * WriteElement_Object calls push a frame and write an opening bracket; the matching End call
 * writes the closing one and pops. Each value written bumps the enclosing frame's count so the
 * next value gets a leading comma. Calls that do not fit the current container, such as a pair
 * inside an array, are ignored without output.
 */
using System.Collections.Generic;

namespace pellavel
{
	/// <summary>
	/// Builds JSON by string concatenation with a stack of open containers.
	/// </summary>
	public class JsonWriter
	{
		public string GetJSON()
		{
			// An unclosed container gives an empty string, e.g. after BeginObject and one pair but
			// no EndObject.
			if ( m_stateStack.Count > 0 )
				return "";

			return m_json;
		}

		public void BeginObject()
		{
			if ( !PushState( StateType.Object ) )
				return;

			m_json += "{";
		}

		public void WritePair_String( string     name,
									  string     value )
		{
			// The parent frame is captured before writing; its count decides the comma, e.g. the
			// third pair gets one because count is 2.
			var state = currentState;

			if ( state.type != StateType.Object )
				return;

			if ( state.count > 0 )
				m_json += ",";

			AddString( name );
			m_json += ":";
			AddString( value );

			++state.count;
		}

		public void WritePair_Bool( string name,
									bool   value )
		{
			var state = currentState;

			if ( state.type != StateType.Object )
				return;

			if ( state.count > 0 )
				m_json += ",";

			AddString( name );
			m_json += ":" + ( value ? "true" : "false" );

			++state.count;
		}

		public void WritePair_Int( string name,
								   int    value )
		{
			var state = currentState;

			if ( state.type != StateType.Object )
				return;

			if ( state.count > 0 )
				m_json += ",";

			AddString( name );
			m_json += ":" + value.ToString();

			++state.count;
		}

		public void WritePair_Long( string name,
									long   value )
		{
			var state = currentState;

			if ( state.type != StateType.Object )
				return;

			if ( state.count > 0 )
				m_json += ",";

			AddString( name );
			m_json += ":" + value.ToString();

			++state.count;
		}

		public void WritePair_Object( string name )
		{
			var state = currentState;

			if ( state.type != StateType.Object )
				return;

			// state still refers to the parent after the push, so the comma and count apply to the
			// enclosing object while the new frame starts at zero.
			if ( !PushState( StateType.Object ) )
				return;

			if ( state.count > 0 )
				m_json += ",";

			AddString( name );
			m_json += ":{";

			++state.count;
		}

		/// <summary>
		/// obj is appended verbatim, so it must already be complete JSON text.
		/// </summary>
		public void WritePair_Object( string name,
									  string obj )
		{
			var state = currentState;

			if ( state.type != StateType.Object )
				return;

			if ( state.count > 0 )
				m_json += ",";

			AddString( name );
			m_json += ":" + obj;

			++state.count;
		}

		public void WritePair_Array( string name )
		{
			var state = currentState;

			if ( state.type != StateType.Object )
				return;

			if ( !PushState( StateType.Array ) )
				return;

			if ( state.count > 0 )
				m_json += ",";

			AddString( name );
			m_json += ":[";

			++state.count;
		}

		public void EndObject()
		{
			if ( currentState.type != StateType.Object )
				return;

			m_json += "}";
			m_stateStack.Pop();
		}

		public void BeginArray()
		{
			if ( !PushState( StateType.Array ) )
				return;

			m_json += "[";
		}

		public void WriteElement_Object()
		{
			var state = currentState;

			if ( state.type != StateType.Array )
				return;

			if ( !PushState( StateType.Object ) )
				return;

			if ( state.count > 0 )
				m_json += ",";

			m_json += "{";

			++state.count;
		}

		public void WriteElement_Int( int value )
		{
			var state = currentState;

			if ( state.type != StateType.Array )
				return;

			if ( state.count > 0 )
				m_json += ",";

			m_json += value.ToString();

			++state.count;
		}

		public void WriteElement_String( string     value )
		{
			var state = currentState;

			if ( state.type != StateType.Array )
				return;

			if ( state.count > 0 )
				m_json += ",";

			AddString( value );

			++state.count;
		}

		public void EndArray()
		{
			if ( currentState.type != StateType.Array )
				return;

			m_json += "]";
			m_stateStack.Pop();
		}

		private class State
		{
			public StateType type;
			public int count;

			public State( StateType t, int c )
			{
				type = t;
				count = c;
			}
		}

		private enum StateType
		{
			None,
			Object,
			Array
		}

		/// <summary>
		/// With the stack empty this yields NONE_STATE, whose None type makes every write and End
		/// call a no-op.
		/// </summary>
		private State currentState
		{
			get
			{
				return m_stateStack.Count > 0 ? m_stateStack.Peek() : NONE_STATE;
			}
		}

		private bool PushState( StateType type )
		{
			m_stateStack.Push( new State( type, 0 ) );

			return true;
		}

		/// <summary>
		/// Escapes the string and, through the second argument, wraps it in double quotes, so names
		/// and values are written as JSON string literals.
		/// </summary>
		private void AddString( string s )
		{
			m_json += System.Web.HttpUtility.JavaScriptStringEncode( s, true );
		}
		
		private string m_json = "";
		private readonly State NONE_STATE = new State( StateType.None, 0 );
		private Stack<State> m_stateStack = new Stack<State>( 8 );
	}
}
