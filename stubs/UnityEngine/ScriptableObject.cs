// Stand-in for UnityEngine.ScriptableObject: data assets made in code.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance( typeof( T ) ); }

		public static ScriptableObject CreateInstance( Type type )
		{
			var so = (ScriptableObject)Activator.CreateInstance( type, true );
			so.name = "";
			// A private Awake or OnEnable declared on a base class is not found by GetMethod here,
			// though Unity calls it.
			foreach( string m in new[] { "Awake", "OnEnable" } )
				type.GetMethod( m, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null )?.Invoke( so, null );
			return so;
		}
	}
}
