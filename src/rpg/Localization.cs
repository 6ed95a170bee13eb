/*
 * Loads one language's key-to-text table into a static dictionary and answers lookups from it,
 * loading on the first lookup if SetLanguage was never called. Location and NPC name lookups go
 * through the same table. LocalizeUI rewrites UI Text components whose current text is a known
 * key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using pellavel;

namespace rpg
{
    /// <summary>
    /// The game's text by key, from Resources/Localization/&lt;language&gt;.txt (one "key=text" a
    /// line); a language without its own file reads English. A missing key gives the key itself.
    /// </summary>
    public static class Localization
    {
        public const string DEFAULT_LANGUAGE = "en";

        private static Dictionary<string, string> m_texts;

        public static string currentLanguage { get; private set; }

        public static void SetLanguage( string language )
        {
            currentLanguage = string.IsNullOrEmpty( language ) ? DEFAULT_LANGUAGE : language;
            var asset = Resources.Load<TextAsset>( "Localization/" + currentLanguage );
            // Fallback order for "pt-BR" is pt-BR, then pt, then en; if no en file exists, the
            // table stays empty and every lookup returns its key.
            if ( asset == null && currentLanguage.Length > 2 )
                asset = Resources.Load<TextAsset>( "Localization/" + currentLanguage.Substring( 0, 2 ) );
            if ( asset == null )
                asset = Resources.Load<TextAsset>( "Localization/" + DEFAULT_LANGUAGE );
            m_texts = new Dictionary<string, string>();
            if ( asset == null )
            {
                LOG.Error( "Localization: no text for " + currentLanguage );
                return;
            }
            foreach ( var line in asset.text.Split( '\n' ) )
            {
                // Splits on the first '=', so the text may itself hold '='. Lines with no key
                // before the '=' or no '=' at all are skipped, a repeated key keeps its last text,
                // and a literal \n becomes a newline.
                int eq = line.IndexOf( '=' );
                if ( eq > 0 )
                    m_texts[line.Substring( 0, eq ).Trim()] = line.Substring( eq + 1 ).TrimEnd( '\r' ).Replace( "\\n", "\n" );
            }
        }

        public static bool GetUIText( string key, out string text )
        {
            // Before any SetLanguage call, currentLanguage is null, which SetLanguage turns into
            // English.
            if ( m_texts == null )
                SetLanguage( currentLanguage );
            return m_texts.TryGetValue( key, out text );
        }

        public static string GetUIText( string key )
        {
            string text;
            return GetUIText( key, out text ) ? text : key;
        }

        public static string GetLocationText( string key )
        {
            return GetUIText( key );
        }

        public static string GetNPCName( string npcID )
        {
            return GetUIText( npcID );
        }

        /// <summary>
        /// Puts the text in place of the keys in every Text under root.
        /// </summary>
        public static void LocalizeUI( GameObject root )
        {
            if ( !root )
                return;
            foreach ( var t in root.GetComponentsInChildren<Text>( true ) )
            {
                string text;
                // The component's text is taken as the key, so a Text that is already translated
                // is left as it is unless its text is itself a key.
                if ( !string.IsNullOrEmpty( t.text ) && GetUIText( t.text, out text ) )
                    t.text = text;
            }
        }
    }
}
