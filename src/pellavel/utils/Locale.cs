/*
 * Caches the current culture name and its two-letter prefix; Init must run first or both
 * properties stay null, e.g. en-US gives language en.
 */
using UnityEngine;
using System.Globalization;

namespace pellavel.utils
{
	public static class Locale
	{
		public static string language { get; private set; }
		public static string languageFull { get; private set; }

		public static void Init()
		{
			languageFull = GetSystemLanguage();
			language = languageFull.Length >= 2 ? languageFull.Substring( 0, 2 ) : languageFull;
		}

		private const string DEFAULT_LANGUAGE = "en-US";

		private static string GetSystemLanguage()
		{
			string culture = CultureInfo.CurrentCulture.Name; // "en-US"

			if ( !string.IsNullOrEmpty( culture ) )
				return culture;

			// The invariant culture has an empty name, hence the fallback.
			return DEFAULT_LANGUAGE;
		}
	}
}
