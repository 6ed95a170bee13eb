// Stand-in for UnityEngine.Networking.UnityWebRequest: URL escaping (form encoding, spaces as "+").
using System.Net;

namespace UnityEngine.Networking
{
	public class UnityWebRequest
	{
		public static string EscapeURL( string s )
		{
			return WebUtility.UrlEncode( s );
		}
	}
}
