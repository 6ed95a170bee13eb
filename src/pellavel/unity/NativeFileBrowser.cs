using UnityEngine;

namespace pellavel.unity
{
	public static class NativeFileBrowser
	{
		public static void Open( string filePath )
		{
			Application.OpenURL( "file://" + filePath );
		}
	}
}
