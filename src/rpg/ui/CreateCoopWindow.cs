/*
 * Asks for a co-op game's name and password and passes both to createGame. The create button is
 * re-checked on open and on every ManualUpdate, since typing changes the name between ticks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   /// <summary>
   /// Asks for a co-op game's name and optional password; create is enabled only while the name
   /// is not empty.
   /// </summary>
   public class CreateCoopWindow : Window {

      [SerializeField] private InputField _GameName;
      [SerializeField] private InputField _Password;
      [SerializeField] private Button _ButtonCreate;

      public Action< string, string > createGame;

      protected override void OnOpenWindow() {
         // A name typed earlier is kept; only an empty field is filled with the player's name, or
         // "" if there is none. The password is cleared on every open.
         if ( string.IsNullOrEmpty( _GameName.text ) ) {
            _GameName.text = App.server.playerName ?? "";
         }
         _Password.text = "";
         UpdateCreateButton();
         UI.Select( _GameName.gameObject );
      }

      public void UI_Create() {
         // Checks the name again, so a call while the button is disabled does nothing.
         if ( createGame != null && !string.IsNullOrEmpty( _GameName.text ) ) {
            createGame( _GameName.text, _Password.text );
         }
      }

      public override void ManualUpdate( float dt ) {
         base.ManualUpdate( dt );
         UpdateCreateButton();
      }

      private void UpdateCreateButton() {
         _ButtonCreate.interactable = !string.IsNullOrEmpty( _GameName.text );
      }

   }

}
