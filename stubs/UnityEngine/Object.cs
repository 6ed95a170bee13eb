// Stand-in for UnityEngine.Object: names, destroyed-as-null, Destroy, Instantiate and the object finders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		readonly int m_id = ++s_nextId;
		internal bool m_destroyed;

		internal string m_name = "";

		public string name
		{
			get => this is Component c && c.m_gameObject != null ? c.m_gameObject.m_name : m_name;
			set
			{
				if( this is Component c && c.m_gameObject != null ) c.m_gameObject.m_name = value;
				else m_name = value;
			}
		}
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public override bool Equals( object other ) { return ReferenceEquals( this, other ) || ( other == null && !this ); }

		public override int GetHashCode() { return m_id; }

		static bool Alive( Object o ) { return !ReferenceEquals( o, null ) && !o.m_destroyed; }

		public static implicit operator bool( Object o ) { return Alive( o ); }

		public static bool operator ==( Object a, Object b )
		{
			if( !Alive( a ) || !Alive( b ) ) return !Alive( a ) && !Alive( b );
			return ReferenceEquals( a, b );
		}

		public static bool operator !=( Object a, Object b ) { return !( a == b ); }

		public static void Destroy( Object obj ) { Destroy( obj, 0f ); }

		public static void Destroy( Object obj, float t )
		{
			if( obj ) PlayerLoop.ScheduleDestroy( obj, t );
		}

		public static void DestroyImmediate( Object obj )
		{
			if( obj ) obj.DestroyNow();
		}

		internal virtual void DestroyNow() { m_destroyed = true; }

		public static void DontDestroyOnLoad( Object target )
		{
			GameObject go = target as GameObject ?? ( target as Component )?.gameObject;
			if( go ) go.transform.root.gameObject.m_keptOnLoad = true;
		}

		public static T Instantiate<T>( T original ) where T : Object { return (T)Serialization.Clone( original, null, false ); }

		public static T Instantiate<T>( T original, Transform parent ) where T : Object { return Instantiate( original, parent, false ); }

		public static T Instantiate<T>( T original, Transform parent, bool instantiateInWorldSpace ) where T : Object
		{
			return (T)Serialization.Clone( original, parent, instantiateInWorldSpace );
		}

		public static T Instantiate<T>( T original, Vector3 position, Quaternion rotation ) where T : Object
		{
			return Instantiate( original, position, rotation, null );
		}

		public static T Instantiate<T>( T original, Vector3 position, Quaternion rotation, Transform parent ) where T : Object
		{
			return (T)Serialization.Clone( original, parent, false, o =>
			{
				o.transform.position = position;
				o.transform.rotation = rotation;
			} );
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var res = new List<T>();
			foreach( GameObject go in GameObject.s_live.ToArray() )
			{
				if( !go.activeInHierarchy ) continue;
				if( go is T g ) res.Add( g );
				foreach( Component c in go.m_components )
					if( c is T t && c ) res.Add( t );
			}
			return res.ToArray();
		}
	}
}
