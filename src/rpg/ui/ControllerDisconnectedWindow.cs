/*
 * Keeps one window up while any assigned controller reports it is not connected. CreateWindow
 * builds it and records it as the instance. Each frame it checks again; once nothing is
 * disconnected it closes, clears the instance, destroys itself and only then calls onClose.
 */
using System;
using System.Linq;
using UnityEngine;
using pellavel.unity;

namespace rpg.ui {

   /// <summary>
   /// Shown while an assigned controller is disconnected; it closes itself once every assigned
   /// controller is back, then calls its onClose.
   /// </summary>
   public class ControllerDisconnectedWindow : Window {

      private static ControllerDisconnectedWindow m_instance;

      private Action m_onClose;

      public static bool isActive {
         get {
            // Unity's object-to-bool conversion makes this false once the instance is cleared or
            // destroyed.
            return m_instance;
         }
      }

      public static bool IsAnyControllerDisconnected() {
         // Null entries are skipped, so empty input slots never count as disconnected.
         return GameInput.assignedInputs.Any( i => i != null && !i.connected );
      }

      public static void CreateWindow( Transform parent, Action onClose ) {
         var window = ObjectCreator.CreateControllerDisconnectedWindow();
         window.transform.SetParent( parent, false );
         window.m_onClose = onClose;
         m_instance = window;
         window.OpenWindow();
      }

      private void Update() {
         if ( !IsAnyControllerDisconnected() ) {
            CloseWindow();
            m_instance = null;
            ObjectHelper.Destroy( this );
            if ( m_onClose != null ) {
               m_onClose();
            }
         }
      }

   }

}
