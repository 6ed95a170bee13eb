/*
 * Password prompt for a named game. Opening clears the field and focuses it, the submit button is
 * enabled each frame only while the field has text, and UI_Submit hands the text to onSubmit if
 * one is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   public class EnterPasswordWindow : Window {

      [SerializeField] private Text _GameName;
      [SerializeField] private InputField _Password;
      [SerializeField] private Button _ButtonSubmit;

      public Action< string > onSubmit;

      public void SetGameName( string gameName ) {
         _GameName.text = gameName;
      }

      protected override void OnOpenWindow() {
         _Password.text = "";
         UI.Select( _Password.gameObject );
      }

      /// <summary>
      /// Has no empty check of its own; it relies on the submit button being disabled while the
      /// field is empty.
      /// </summary>
      public void UI_Submit() {
         if ( onSubmit != null ) {
            onSubmit( _Password.text );
         }
      }

      public override void ManualUpdate( float dt ) {
         base.ManualUpdate( dt );
         _ButtonSubmit.interactable = !string.IsNullOrEmpty( _Password.text );
      }

   }

}
