// Stand-in for UnityEngine.Transform and RectTransform: the ordered hierarchy and a position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		Transform m_parent;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal virtual void CopyValues( Transform o )
		{
			localPosition = o.localPosition;
			localRotation = o.localRotation;
			localScale = o.localScale;
		}

		internal void CopyFrom( Transform o )
		{
			CopyValues( o );
			m_parent = o.m_parent;
			m_children.AddRange( o.m_children );
			foreach( Transform c in m_children ) c.m_parent = this;
			if( m_parent != null ) m_parent.m_children[m_parent.m_children.IndexOf( o )] = this;
		}

		public Transform parent
		{
			get => m_parent;
			set => SetParent( value );
		}

		public Transform root => m_parent == null ? this : m_parent.root;
		public int childCount => m_children.Count;

		public Transform GetChild( int index ) { return m_children[index]; }

		public void SetParent( Transform p ) { SetParent( p, true ); }

		public void SetParent( Transform p, bool worldPositionStays )
		{
			if( p == m_parent ) return;
			for( Transform t = p; t != null; t = t.m_parent ) if( t == this ) return;
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 pos = position;
			Quaternion rot = rotation;
			m_parent?.m_children.Remove( this );
			m_parent = p;
			p?.m_children.Add( this );
			// Only position and rotation are kept. Unlike Unity, localScale is not adjusted, so
			// moving a child under a scaled parent changes its world scale.
			if( worldPositionStays )
			{
				position = pos;
				rotation = rot;
			}
			if( !m_destroyed && wasActive != gameObject.activeInHierarchy ) PlayerLoop.ActiveChanged( gameObject, !wasActive );
		}

		public void SetSiblingIndex( int index )
		{
			if( m_parent == null ) return;
			List<Transform> list = m_parent.m_children;
			list.Remove( this );
			list.Insert( System.Math.Max( 0, System.Math.Min( index, list.Count ) ), this );
		}

		public void DetachChildren()
		{
			foreach( Transform c in m_children.ToArray() ) c.SetParent( null );
		}

		/// <summary>
		/// This enumerates a copy of the child list taken at the start, so reparenting children
		/// inside a foreach still visits each original child once. Unity's enumerator reads the
		/// live list by index and can skip children that move.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		static Quaternion Inverse( Quaternion q ) { return new Quaternion( -q.x, -q.y, -q.z, q.w ); }

		static Vector3 Mul( Vector3 a, Vector3 b ) { return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z ); }

		static Vector3 Div( Vector3 a, Vector3 b )
		{
			return new Vector3( b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z );
		}

		Vector3 TransformPoint( Vector3 p )
		{
			Vector3 v = localRotation * Mul( localScale, p ) + localPosition;
			return m_parent == null ? v : m_parent.TransformPoint( v );
		}

		Vector3 InverseTransformPoint( Vector3 p )
		{
			if( m_parent != null ) p = m_parent.InverseTransformPoint( p );
			return Div( Inverse( localRotation ) * ( p - localPosition ), localScale );
		}

		public Vector3 position
		{
			get => m_parent == null ? localPosition : m_parent.TransformPoint( localPosition );
			set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint( value );
		}

		public Quaternion rotation
		{
			get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
			set => localRotation = m_parent == null ? value : Inverse( m_parent.rotation ) * value;
		}

		public Vector3 forward
		{
			get => rotation * Vector3.forward;
			set => rotation = Quaternion.LookRotation( value );
		}
	}

	public class RectTransform : Transform
	{
	}
}
