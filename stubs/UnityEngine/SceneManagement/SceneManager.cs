// Stand-in for UnityEngine.SceneManagement: scenes are lists of root components (filled by the host) materialized as blank placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Type[]> s_table = new Dictionary<string, Type[]>();
		static Scene s_active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>The host's scene table: a scene name and the components of its root objects.</summary>
		public static void AddScene( string sceneName, params Type[] rootComponents ) { s_table[sceneName] = rootComponents; }

		public static Scene GetActiveScene() { return s_active; }

		/// <summary>Destroys every root object that DontDestroyOnLoad does not keep, then materializes the scene's roots.</summary>
		public static void LoadScene( string sceneName )
		{
			if( !s_table.TryGetValue( sceneName, out Type[] roots ) )
			{
				Debug.LogError( "Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings" );
				return;
			}
			foreach( GameObject go in GameObject.s_live.ToArray() )
				if( go.transform.parent == null && !go.m_keptOnLoad ) go.DestroyNow();
			s_active = new Scene { name = sceneName };
			foreach( Type t in roots ) Serialization.Materialize( t, t.Name, null, false );
			sceneLoaded?.Invoke( s_active, LoadSceneMode.Single );
		}
	}
}
