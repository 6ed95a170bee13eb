/*
 * Fills one row of the co-op game list from a listed game and calls onClick when its button is
 * pressed.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   /// <summary>
   /// One listed co-op game; the button joins it while its version allows.
   /// </summary>
   public class NetGameSlot : MonoBehaviour {

      [SerializeField] private Text _Name;
      [SerializeField] private Text _Players;
      [SerializeField] private Text _Region;
      [SerializeField] private Text _Difficulty;
      [SerializeField] private Text _HeroLevels;
      [SerializeField] private GameObject _Lock;
      [SerializeField] private Button _Button;

      private Action m_onClick;

      public Button button {
         get {
            return _Button;
         }
      }

      public void Init( PUNServer.IGame game, Action onClick ) {
         _Name.text = game.gameName;
         // Reads as count over maximum, such as 3/4; the region line appends the ping, as in eu
         // [40ms].
         _Players.text = game.playerCount + "/" + game.maxPlayerCount;
         _Region.text = game.region + " [" + game.ping + "ms]";
         _Difficulty.text = Localization.GetUIText( game.difficulty.ToString().ToLower() );
         // Each hero level gets the localized Lv. prefix and they are joined with commas; without
         // levels the text is blank.
         _HeroLevels.text = game.heroLevels != null ? string.Join( ", ", game.heroLevels.Select( l => Localization.GetUIText( "Lv." ) + l ) ) : "";
         _Lock.SetActive( game.needPassword );
         // The button is interactable only when the game reports canJoin; the password lock is
         // shown separately and does not change it.
         _Button.interactable = game.canJoin;
         m_onClick = onClick;
      }

      public void UI_OnButton() {
         if ( m_onClick != null ) {
            m_onClick();
         }
      }

   }

}
