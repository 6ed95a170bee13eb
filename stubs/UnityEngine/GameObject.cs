// Stand-in for UnityEngine.GameObject: a named, activatable holder of components in a Transform hierarchy.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_live = new List<GameObject>();

		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_asset;
		internal bool m_keptOnLoad;
		Transform m_transform;

		public GameObject() : this( "New Game Object" ) { }

		public GameObject( string name ) : this( name, false, typeof( Transform ) ) { }

		internal GameObject( string name, bool asset, Type transformType )
		{
			this.name = name;
			m_asset = asset;
			m_transform = (Transform)Activator.CreateInstance( transformType, true );
			m_transform.m_gameObject = this;
			m_components.Add( m_transform );
			if( !asset ) s_live.Add( this );
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;
		public bool activeSelf => m_activeSelf;

		public bool activeInHierarchy
		{
			get
			{
				if( m_destroyed || m_asset || !m_activeSelf ) return false;
				Transform p = m_transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		internal bool isAsset => m_asset || ( m_transform.parent != null && m_transform.parent.gameObject.isAsset );

		public void SetActive( bool value )
		{
			// A destroyed object silently ignores the call here, whereas Unity throws a
			// MissingReferenceException.
			if( m_activeSelf == value || m_destroyed ) return;
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			if( wasActive != activeInHierarchy ) PlayerLoop.ActiveChanged( this, !wasActive );
		}

		internal void ReplaceTransform( Type type )
		{
			var t = (Transform)Activator.CreateInstance( type, true );
			t.m_gameObject = this;
			t.CopyFrom( m_transform );
			m_components[0] = t;
			m_transform = t;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent( typeof( T ) ); }

		public Component AddComponent( Type type )
		{
			if( typeof( Transform ).IsAssignableFrom( type ) )
			{
				if( !type.IsInstanceOfType( m_transform ) ) ReplaceTransform( type );
				return m_transform;
			}
			foreach( RequireComponent rc in type.GetCustomAttributes<RequireComponent>( true ) )
				if( GetComponent( rc.m_Type0 ) == null ) AddComponent( rc.m_Type0 );
			var c = (Component)Activator.CreateInstance( type, true );
			c.m_gameObject = this;
			m_components.Add( c );
			if( activeInHierarchy ) PlayerLoop.Activate( c );
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent( typeof( T ) ); }

		public Component GetComponent( Type type )
		{
			foreach( Component c in m_components )
				if( type.IsInstanceOfType( c ) && !c.m_destroyed ) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var res = new List<T>();
			Collect( res, false, true, true );
			return res.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>( false ); }

		public T GetComponentInChildren<T>( bool includeInactive )
		{
			T[] all = GetComponentsInChildren<T>( includeInactive );
			return all.Length > 0 ? all[0] : default( T );
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>( false ); }

		public T[] GetComponentsInChildren<T>( bool includeInactive )
		{
			var res = new List<T>();
			Collect( res, true, includeInactive, true );
			return res.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for( Transform t = m_transform; t != null; t = t.parent )
			{
				if( !t.gameObject.activeInHierarchy ) continue;
				T c = t.gameObject.GetComponent<T>();
				if( c != null ) return c;
			}
			return default( T );
		}

		void Collect<T>( List<T> res, bool children, bool includeInactive, bool root )
		{
			if( !includeInactive && !m_activeSelf ) return;
			if( !includeInactive && root && !isAsset && !activeInHierarchy ) return;
			foreach( Component c in m_components )
				if( c is T t && !c.m_destroyed ) res.Add( t );
			if( children )
				foreach( Transform ch in m_transform.m_children.ToArray() )
					ch.gameObject.Collect( res, true, includeInactive, false );
		}

		/// <summary>
		/// Only the whole name is compared, whereas Unity's Find also accepts a slash-separated
		/// hierarchy path.
		/// </summary>
		public static GameObject Find( string name )
		{
			foreach( GameObject go in s_live )
				if( go.name == name && go.activeInHierarchy ) return go;
			return null;
		}

		internal override void DestroyNow()
		{
			if( m_destroyed ) return;
			for( int i = m_components.Count - 1; i > 0; i-- ) m_components[i].DestroyNow();
			foreach( Transform ch in m_transform.m_children.ToArray() ) ch.gameObject.DestroyNow();
			m_transform.m_destroyed = true;
			m_transform.SetParent( null, false );
			m_destroyed = true;
			s_live.Remove( this );
		}
	}
}
