// Stand-in for Unity's serialization: Instantiate's deep copy and the blank placeholders that stand in for scene and prefab objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialization
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly s_stubs = typeof( Object ).Assembly;
		static readonly Type[] s_core = { typeof( Object ), typeof( Component ), typeof( Behaviour ), typeof( MonoBehaviour ), typeof( Transform ), typeof( RectTransform ), typeof( GameObject ), typeof( ScriptableObject ), typeof( object ), typeof( ValueType ) };

		static bool IsBcl( Type t ) { return t.Assembly == typeof( object ).Assembly || t.Assembly.GetName().Name.StartsWith( "System" ); }
		static bool IsGame( Type t ) { return t.Assembly != s_stubs && !IsBcl( t ); }

		static bool IsSerialized( FieldInfo f )
		{
			return ( f.IsPublic || f.IsDefined( typeof( SerializeField ) ) ) && !f.IsDefined( typeof( NonSerializedAttribute ) ) && !f.IsInitOnly && !f.IsLiteral;
		}

		/// <summary>The serialized fields of a type and its bases, up to the engine's own classes; a stand-in type's fields all count unless gameOnly.</summary>
		static IEnumerable<FieldInfo> Fields( Type type, bool gameOnly )
		{
			for( Type t = type; t != null && !s_core.Contains( t ); t = t.BaseType )
			{
				bool game = IsGame( t );
				if( gameOnly && !game ) yield break;
				foreach( FieldInfo f in t.GetFields( Declared ) )
					if( game ? IsSerialized( f ) : !typeof( Delegate ).IsAssignableFrom( f.FieldType ) ) yield return f;
			}
		}

		internal static object New( Type t )
		{
			if( t.IsValueType || t.GetConstructor( Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null ) != null )
				return Activator.CreateInstance( t, true );
			ConstructorInfo c = t.GetConstructors( Declared ).OrderBy( x => x.GetParameters().Length ).FirstOrDefault();
			if( c == null ) return RuntimeHelpers.GetUninitializedObject( t );
			return c.Invoke( c.GetParameters().Select( p => p.ParameterType.IsValueType ? Activator.CreateInstance( p.ParameterType ) : null ).ToArray() );
		}

		// ---- Instantiate ----

		static readonly object Skip = new object();

		internal static Object Clone( Object original, Transform parent, bool worldStays, Action<GameObject> place = null )
		{
			if( !original ) throw new ArgumentException( "The Object you want to instantiate is null." );
			GameObject src = original as GameObject ?? ( original as Component )?.gameObject;
			var map = new Dictionary<object, object>( ReferenceEqualityComparer.Instance );
			if( src == null )
			{
				Object copy = (Object)New( original.GetType() );
				map[original] = copy;
				CopyFields( original, copy, map, 0 );
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject root = CloneTree( src, map );
			root.name = src.name + "(Clone)";
			foreach( var kv in map.ToArray() )
				if( kv.Key is Component c && !( c is Transform ) ) CopyFields( c, kv.Value, map, 0 );
			if( parent != null ) root.transform.SetParent( parent, worldStays );
			place?.Invoke( root );
			root.m_activeSelf = src.m_activeSelf;
			if( root.activeInHierarchy ) PlayerLoop.ActiveChanged( root, true );
			return (Object)map[original];
		}

		static GameObject CloneTree( GameObject src, Dictionary<object, object> map )
		{
			var go = new GameObject( src.name, false, src.transform.GetType() );
			go.m_activeSelf = false;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.CopyValues( src.transform );
			foreach( Component c in src.m_components )
			{
				if( c is Transform || c.m_destroyed ) continue;
				var copy = (Component)New( c.GetType() );
				copy.m_gameObject = go;
				if( c is Behaviour b ) ( (Behaviour)copy ).m_enabled = b.m_enabled;
				go.m_components.Add( copy );
				map[c] = copy;
			}
			foreach( Transform ch in src.transform.m_children )
			{
				GameObject childCopy = CloneTree( ch.gameObject, map );
				childCopy.m_activeSelf = ch.gameObject.m_activeSelf;
				childCopy.transform.SetParent( go.transform, false );
			}
			return go;
		}

		static void CopyFields( object src, object dst, Dictionary<object, object> map, int depth )
		{
			foreach( FieldInfo f in Fields( src.GetType(), false ) )
			{
				object v = Copy( f.GetValue( src ), map, depth );
				if( v != Skip ) f.SetValue( dst, v );
			}
		}

		static object Copy( object v, Dictionary<object, object> map, int depth )
		{
			// A null is copied as null here, while for a field of a serializable custom class type
			// Unity gives the clone a new default instance.
			if( v == null ) return null;
			Type t = v.GetType();
			if( v is Object o ) return map.TryGetValue( o, out object m ) ? m : o;
			if( t.IsPrimitive || t.IsEnum || v is string || v is decimal ) return v;
			if( v is Delegate || depth > 10 ) return Skip;
			// Arrays and lists are copied at any nesting depth here, while Unity does not
			// serialize an array or list whose elements are themselves arrays or lists.
			if( v is Array a )
			{
				Array r = Array.CreateInstance( t.GetElementType(), a.Length );
				for( int i = 0; i < a.Length; i++ )
				{
					object e = Copy( a.GetValue( i ), map, depth + 1 );
					if( e != Skip ) r.SetValue( e, i );
				}
				return r;
			}
			if( t.IsGenericType && t.GetGenericTypeDefinition() == typeof( List<> ) )
			{
				var r = (IList)Activator.CreateInstance( t );
				foreach( object e in (IList)v )
				{
					object c = Copy( e, map, depth + 1 );
					if( c != Skip ) r.Add( c );
				}
				return r;
			}
			if( IsBcl( t ) ) return t.IsValueType ? v : Skip;
			// A custom struct is copied here even without [Serializable], while Unity serializes a
			// custom struct only when it has that attribute.
			if( !t.IsValueType && !t.IsDefined( typeof( SerializableAttribute ) ) ) return Skip;
			object copy = t.IsValueType ? v : New( t );
			CopyFields( v, copy, map, depth + 1 );
			return copy;
		}

		// ---- Blank placeholders ----

		static readonly Dictionary<(Type, string), Object> s_assets = new Dictionary<(Type, string), Object>();

		/// <summary>A blank asset of an asset type (Sprite, AudioClip, a ScriptableObject, ...), made once per type and name.</summary>
		internal static Object BlankAsset( Type t, string name )
		{
			if( s_assets.TryGetValue( ( t, name ), out Object a ) && a ) return a;
			a = typeof( ScriptableObject ).IsAssignableFrom( t ) ? ScriptableObject.CreateInstance( t ) : (Object)New( t );
			a.name = name;
			return s_assets[( t, name )] = a;
		}

		/// <summary>A new object carrying a component of the given type, its serialized fields filled with blank placeholders.</summary>
		internal static Component Materialize( Type type, string name, Transform parent, bool asset, List<Type> branch = null )
		{
			var go = new GameObject( name, asset, typeof( RectTransform ) );
			go.m_activeSelf = false;
			if( parent != null ) go.transform.SetParent( parent, false );
			Component c = go.AddComponent( type );
			Fill( c, go.transform, "", branch ?? new List<Type> { type } );
			go.m_activeSelf = true;
			if( go.activeInHierarchy ) PlayerLoop.ActiveChanged( go, true );
			return c;
		}

		static void Fill( object target, Transform owner, string prefix, List<Type> branch )
		{
			foreach( FieldInfo f in Fields( target.GetType(), true ) )
			{
				object v = f.GetValue( target );
				Type ft = f.FieldType;
				string name = prefix + f.Name;
				if( ft.IsArray )
				{
					if( v is Array arr && arr.Length > 0 ) continue;
					Type et = ft.GetElementType();
					if( !Fillable( et ) ) { f.SetValue( target, Array.CreateInstance( et, 0 ) ); continue; }
					Array r = Array.CreateInstance( et, 4 );
					for( int i = 0; i < 4; i++ ) r.SetValue( Blank( et, null, name + "[" + i + "]", owner, branch ), i );
					f.SetValue( target, r );
				}
				else if( ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof( List<> ) )
				{
					if( v != null ) continue;
					Type et = ft.GetGenericArguments()[0];
					var list = (IList)Activator.CreateInstance( ft );
					if( Fillable( et ) )
						for( int i = 0; i < 4; i++ ) list.Add( Blank( et, null, name + "[" + i + "]", owner, branch ) );
					f.SetValue( target, list );
				}
				else if( ft == typeof( string ) )
				{
					if( v == null ) f.SetValue( target, "" );
				}
				else if( !ft.IsValueType && ( v == null || ( IsGame( ft ) && !typeof( Object ).IsAssignableFrom( ft ) ) ) )
				{
					// An empty reference field gets a new placeholder object here, whereas in a
					// Unity scene an unassigned Object reference field stays null.
					object b = Blank( ft, v, name, owner, branch );
					if( b != null ) f.SetValue( target, b );
				}
			}
		}

		static bool Fillable( Type t )
		{
			return typeof( Object ).IsAssignableFrom( t ) || ( !t.IsValueType && t.IsDefined( typeof( SerializableAttribute ) ) && IsGame( t ) );
		}

		static object Blank( Type t, object current, string name, Transform owner, List<Type> branch )
		{
			if( t == typeof( GameObject ) )
			{
				var go = new GameObject( name, false, typeof( RectTransform ) );
				go.transform.SetParent( owner, false );
				return go;
			}
			if( typeof( Component ).IsAssignableFrom( t ) )
			{
				if( t.IsAbstract || branch.Contains( t ) ) return null;
				branch.Add( t );
				Component c = Materialize( t, name, owner, false, branch );
				branch.RemoveAt( branch.Count - 1 );
				return c;
			}
			if( typeof( Object ).IsAssignableFrom( t ) ) return t.IsAbstract ? null : BlankAsset( t, name );
			if( t.IsAbstract || t.IsInterface || IsBcl( t ) ) return current;
			if( !IsGame( t ) ) return current ?? New( t );
			if( !t.IsDefined( typeof( SerializableAttribute ) ) ) return current;
			if( branch.Contains( t ) ) return current;
			object inst = current ?? New( t );
			branch.Add( t );
			Fill( inst, owner, name + ".", branch );
			branch.RemoveAt( branch.Count - 1 );
			return inst;
		}
	}
}
