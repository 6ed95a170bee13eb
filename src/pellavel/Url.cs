/*
 * Escapes strings for URLs and opens links through Application.OpenURL.
 */
using UnityEngine;

namespace pellavel
{
	public class Url
	{
		public static string EscapeURL( string url )
	    {
	        url = UnityEngine.Networking.UnityWebRequest.EscapeURL( url );

	        // Spaces come out of EscapeURL as '+', so they are rewritten as %20.
	        return url.Replace( "+", "%20" );
	    }

	    public static void Open( string url )
	    {
			Application.OpenURL( url );
	    }

		public static void OpenFacebookPage( string appUrl,
									  string webUrl )
	    {
	    	Open( webUrl );
	    }
	}
}
