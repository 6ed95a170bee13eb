/*
 * Sets up the ending scene on Awake. It plays music, sets the ambient color, shows the skip button
 * for the platform, dresses the hero avatars, and shows either the princess or the ship. The data
 * comes from overrideStoryData when set, otherwise from the running game. Each frame it updates
 * the UI and the lights gathered on Awake, relative to the lighting point.
 */
using System;
using pellavel;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {
   public class Final: MonoBehaviour {

      [SerializeField] private rpg.gameobject.HeroAvatar[] _HeroAvatars;
      [SerializeField] private GameObject _Princess;
      [SerializeField] private GameObject _Ship;
      [SerializeField] private Transform _LightingPoint;
      [SerializeField] private AudioClip _Music;

      [SerializeField] private Button _SkipButton;
      [SerializeField] private Button _SkipButtonXbox;
      [SerializeField] private Button _PromoButton;

      [SerializeField] private Color _Ambient = Color.white;

      private SimpleLightManager m_lightManager;


      /// <summary>
      /// Static and read once: Awake uses it and sets it back to null, so it applies only to the
      /// next Final scene loaded.
      /// </summary>
      public static App.StoryCompleteData overrideStoryData;
      private void Awake() {
         bool console = pellavel.unity.Platform.console;
         Localization.LocalizeUI( gameObject );
         MusicManager.PlayMusic( _Music );

         Shaders.SetAmbientColor( _Ambient );

         if ( _SkipButton ) {
            _SkipButton.gameObject.SetActive( !console );
         }
         if ( _SkipButtonXbox ) {
            _SkipButtonXbox.gameObject.SetActive( console );
         }
         // Selects whichever skip button was just activated for the platform.
         UI.Select( console ? _SkipButtonXbox : _SkipButton );

         bool princessSaved;
         int heroesCount;
         if ( overrideStoryData != null ) {
            princessSaved = overrideStoryData.princessSaved;
            heroesCount = overrideStoryData.heroes.Length;
            // Heroes beyond the number of avatars are skipped; avatars beyond the number of heroes
            // are hidden below.
            for ( int i = 0; i < heroesCount && i < _HeroAvatars.Length; ++i ) {
               App.StoryCompleteData.Hero data = overrideStoryData.heroes[i];
               _HeroAvatars[i].Setup( data.hat, data.weapon, data.shield, data.customisation, data.backpackUpgradeIndex );
            }
            overrideStoryData = null;
         } else {
            var game = App.game;
            princessSaved = game.gameVariables.GetGlobalQuestVariable_Bool( "princess_protected" );
            heroesCount = game.heroes.Count;
            for ( int i = 0; i < heroesCount && i < _HeroAvatars.Length; ++i ) {
               _HeroAvatars[i].Setup( game.heroes[i] );
            }
         }
         // Example: 2 heroes and 4 avatars hides avatars 2 and 3.
         for ( int i = heroesCount; i < _HeroAvatars.Length; ++i ) {
            _HeroAvatars[i].gameObject.SetActive( false );
         }
         _Princess.SetActive( princessSaved );
         // Exactly one of the princess and the ship is shown.
         _Ship.SetActive( !princessSaved );

         m_lightManager = new SimpleLightManager();
         m_lightManager.Reinit();
         // Only lights present in the scene at Awake are registered.
         UnityEngine.Object.FindObjectsOfType< SimpleLight >().ForEach( sl => m_lightManager.AddLight( sl ) );
         GameInput.SetInputToFirstAssigned();
      }

      public void UI_LoadMainMenu() {
         App.LoadMainMenu();
      }

      private void Update() {
         UI.Update();
         if ( m_lightManager != null ) {
            m_lightManager.ManualUpdate( _LightingPoint.position );
         }
      }

   }

}
