// Stand-in for UnityEngine.Component and Behaviour: what sits on a GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject?.transform;
		public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }

		public bool CompareTag( string t ) { return m_gameObject.CompareTag( t ); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent( Type type ) { return m_gameObject.GetComponent( type ); }
		public bool TryGetComponent<T>( out T component ) { return m_gameObject.TryGetComponent( out component ); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>( bool includeInactive ) { return m_gameObject.GetComponentInChildren<T>( includeInactive ); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>( bool includeInactive ) { return m_gameObject.GetComponentsInChildren<T>( includeInactive ); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public void SendMessage( string methodName ) { m_gameObject.SendMessage( methodName ); }
		public void SendMessage( string methodName, object value ) { m_gameObject.SendMessage( methodName, value ); }

		internal override void DestroyNow()
		{
			if( m_destroyed ) return;
			if( this is Transform )
			{
				m_destroyed = true;
				return;
			}
			if( m_gameObject.activeInHierarchy ) PlayerLoop.Deactivate( this );
			PlayerLoop.Destroyed( this );
			m_destroyed = true;
			m_gameObject.m_components.Remove( this );
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get => m_enabled;
			set
			{
				if( m_enabled == value ) return;
				m_enabled = value;
				if( m_gameObject != null && m_gameObject.activeInHierarchy && !m_destroyed ) PlayerLoop.EnabledChanged( this, value );
			}
		}

		public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
	}
}
