/*
 * Shows one message text; SetText sets the same text as the property, and OK closes the window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   /// <summary>
   /// Shows one message; OK closes it.
   /// </summary>
   public class MessageWindow : Window {

      [SerializeField] private Text _Text;

      public string text {
         get {
            return _Text.text;
         }
         set {
            _Text.text = value;
         }
      }

      public void SetText( string text ) {
         this.text = text;
      }

      public void UI_Ok() {
         CloseWindow();
      }

   }

}
