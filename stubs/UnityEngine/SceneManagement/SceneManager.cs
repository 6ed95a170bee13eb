// Stand-in for UnityEngine.SceneManagement: scenes are lists of root components (filled by the host) materialized as blank placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public bool isLoaded => name != null;
		public bool IsValid() { return name != null; }

		public GameObject[] GetRootGameObjects()
		{
			var res = new List<GameObject>();
			foreach( GameObject go in GameObject.s_live )
				if( go.transform.parent == null && !go.m_keptOnLoad ) res.Add( go );
			return res.ToArray();
		}
	}

	public static class SceneManager
	{
		static readonly List<(string name, Type[] roots)> s_table = new List<(string, Type[])>();
		static Scene s_active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;

		public static int sceneCount => 1;
		public static int sceneCountInBuildSettings => s_table.Count;

		/// <summary>The host's scene table: a scene name and the components of its root objects, in build order.</summary>
		public static void AddScene( string sceneName, params Type[] rootComponents )
		{
			s_table.RemoveAll( s => s.name == sceneName );
			s_table.Add( ( sceneName, rootComponents ) );
		}

		public static Scene GetActiveScene() { return s_active; }

		public static void LoadScene( int sceneBuildIndex ) { LoadScene( sceneBuildIndex, LoadSceneMode.Single ); }

		public static void LoadScene( int sceneBuildIndex, LoadSceneMode mode )
		{
			if( sceneBuildIndex < 0 || sceneBuildIndex >= s_table.Count ) Debug.LogError( "Scene with build index " + sceneBuildIndex + " couldn't be loaded" );
			else LoadScene( s_table[sceneBuildIndex].name, mode );
		}

		public static void LoadScene( string sceneName ) { LoadScene( sceneName, LoadSceneMode.Single ); }

		public static void LoadScene( string sceneName, LoadSceneMode mode )
		{
			int index = s_table.FindIndex( s => s.name == sceneName );
			if( index < 0 )
			{
				Debug.LogError( "Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings" );
				return;
			}
			if( mode == LoadSceneMode.Single )
			{
				Scene old = s_active;
				foreach( GameObject go in GameObject.s_live.ToArray() )
					if( go.transform.parent == null && !go.m_keptOnLoad ) go.DestroyNow();
				if( old.name != null ) sceneUnloaded?.Invoke( old );
			}
			s_active = new Scene { name = sceneName, buildIndex = index };
			foreach( Type t in s_table[index].roots ) Serialization.Materialize( t, t.Name, null, false );
			sceneLoaded?.Invoke( s_active, mode );
		}

		public static AsyncOperation LoadSceneAsync( string sceneName ) { return LoadSceneAsync( sceneName, LoadSceneMode.Single ); }

		public static AsyncOperation LoadSceneAsync( string sceneName, LoadSceneMode mode )
		{
			LoadScene( sceneName, mode );
			return new AsyncOperation();
		}
	}
}
