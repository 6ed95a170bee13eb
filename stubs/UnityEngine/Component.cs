// Stand-in for UnityEngine.Component and Behaviour: what sits on a GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject?.transform;
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent( Type type ) { return m_gameObject.GetComponent( type ); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>( bool includeInactive ) { return m_gameObject.GetComponentInChildren<T>( includeInactive ); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>( bool includeInactive ) { return m_gameObject.GetComponentsInChildren<T>( includeInactive ); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

		internal override void DestroyNow()
		{
			if( m_destroyed ) return;
			// A Transform is only marked destroyed and stays on its object; Unity refuses to
			// destroy a Transform and logs an error.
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
