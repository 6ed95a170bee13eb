/*
 * Difficulty picker window: it focuses the Normal button on open and forwards each button's choice
 * to selectDifficulty, doing nothing when no handler is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   public class DifficultyWindow : Window {

      [SerializeField] private Button _ButtonNormal;

      /// <summary>
      /// Set by the window's user; each UI_ handler checks it for null before calling.
      /// </summary>
      public Action< rpg.game.GameDifficulty > selectDifficulty;

      protected override void OnOpenWindow() {
         UI.Select( _ButtonNormal );
      }

      public void UI_Easy() {
         if ( selectDifficulty != null ) {
            selectDifficulty( game.GameDifficulty.Easy );
         }
      }

      public void UI_Normal() {
         if ( selectDifficulty != null ) {
            selectDifficulty( game.GameDifficulty.Normal );
         }
      }

      public void UI_Hard() {
         if ( selectDifficulty != null ) {
            selectDifficulty( game.GameDifficulty.Hard );
         }
      }

   }

}
