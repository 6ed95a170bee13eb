/*
 * Reads Unity's Application for the platform's name and its console flag. The store property maps
 * the Xbox, PlayStation and Switch targets to one string each. Every other platform, including any
 * unlisted console and mobile builds, gets "steam".
 */
using UnityEngine;

namespace pellavel.unity
{
	public static class Platform
	{
		public static string name => Application.platform.ToString();

		public static bool console => Application.isConsolePlatform;

		/// <summary>The store the build sells through: the console's own, else Steam.</summary>
		public static string store
		{
			get
			{
				switch ( Application.platform )
				{
					case RuntimePlatform.XboxOne:
					case RuntimePlatform.GameCoreXboxOne:
					case RuntimePlatform.GameCoreXboxSeries:
						return "microsoft";
					case RuntimePlatform.PS4:
					case RuntimePlatform.PS5:
						return "sony";
					case RuntimePlatform.Switch:
						return "nintendo";
				}
				return "steam";
			}
		}
	}
}
