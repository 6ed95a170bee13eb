/*
 * Text-entry window: SetText can preload the field, the submit button is enabled on open and every
 * frame only while the field has text, and UI_Submit passes the current text to onSubmit if one is
 * set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   public class EnterTextWindow : Window {

      [SerializeField] private InputField _InputField;
      [SerializeField] private Button _ButtonSubmit;


      public Action< string > onSubmit;

      public void SetText( string text ) {
         _InputField.text = text;
      }

      /// <summary>
      /// Unlike the password window, opening keeps any preloaded text and does not move the
      /// selection.
      /// </summary>
      protected override void OnOpenWindow() {
         UpdateSubmitButton();
      }

      public void UI_Submit() {
         if ( onSubmit != null ) {
            onSubmit( _InputField.text );
         }
      }

      public override void ManualUpdate( float dt ) {
         base.ManualUpdate( dt );
         UpdateSubmitButton();
      }

      private void UpdateSubmitButton() {
         _ButtonSubmit.interactable = !string.IsNullOrEmpty( _InputField.text );
      }

   }

}
