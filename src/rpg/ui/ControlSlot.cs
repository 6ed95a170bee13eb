/*
 * Shows one control's name and its three bound keys, and rebinds one of them by polling every
 * KeyCode each frame while a key button is listening. UI_Listen records which of the three keys is
 * listening and reports its button through onListening. Update binds the first key pressed, or
 * only stops on Escape, and then reports the same button again with false. m_listenSlot is the
 * shared state: -1 means idle, and 0 to 2 pick the key.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   /// <summary>
   /// One rebindable control of the options: its name and three keys. A key button listens for
   /// the next key pressed and binds it; cancel stops listening.
   /// </summary>
   public class ControlSlot : MonoBehaviour {

      [SerializeField] private Text _Name;
      [SerializeField] private Button _Control1;
      [SerializeField] private Button _Control2;
      [SerializeField] private Button _Control3;
      [SerializeField] private Text _Key1;
      [SerializeField] private Text _Key2;
      [SerializeField] private Text _Key3;

      public Action< bool, Transform > onListening;
      public Action playButtonSound;

      private ControlType m_controlType;
      private int m_listenSlot = -1;

      /// <summary>
      /// Every KeyCode value, built once and scanned in enum order each listening frame, so the
      /// first pressed key in that order wins.
      /// </summary>
      private static readonly KeyCode[] KEYS = (KeyCode[]) Enum.GetValues( typeof( KeyCode ) );

      public Selectable control1 { get { return _Control1; } }
      public Selectable control2 { get { return _Control2; } }
      public Selectable control3 { get { return _Control3; } }
      public Selectable selectable { get { return _Control1; } }
      public bool listening { get { return m_listenSlot != -1; } }

      public void Init( ControlType controlType ) {
         m_controlType = controlType;
         // The label key is the type's name lowercased after "control_", so a value named Jump
         // would read control_jump.
         _Name.text = Localization.GetUIText( "control_" + controlType.ToString().ToLower() );
         UpdateSlot();
      }

      public void SetUpNeighbours( Selectable c1, Selectable c2, Selectable c3 ) {
         NavigationBuilder.SetUp( _Control1, c1 );
         NavigationBuilder.SetUp( _Control2, c2 );
         NavigationBuilder.SetUp( _Control3, c3 );
      }

      public void SetDownNeighbours( Selectable c1, Selectable c2, Selectable c3 ) {
         NavigationBuilder.SetDown( _Control1, c1 );
         NavigationBuilder.SetDown( _Control2, c2 );
         NavigationBuilder.SetDown( _Control3, c3 );
      }

      public void UpdateSlot() {
         // Reads indices 0 to 2, so GetKeys must return at least three keys; an unbound key (None)
         // shows as "-".
         var keys = GameInput.GetKeys( m_controlType );
         _Key1.text = KeyName( keys[0] );
         _Key2.text = KeyName( keys[1] );
         _Key3.text = KeyName( keys[2] );
      }

      public void UI_Listen( int slot ) {
         // A second key button pressed while one is listening is ignored, so only one binding is
         // captured at a time.
         if ( listening ) {
            return;
         }
         m_listenSlot = slot;
         if ( playButtonSound != null ) {
            playButtonSound();
         }
         if ( onListening != null ) {
            onListening( true, KeyButton().transform );
         }
      }

      private void Update() {
         if ( !listening ) {
            return;
         }
         foreach ( var key in KEYS ) {
            if ( key != KeyCode.None && Input.GetKeyDown( key ) ) {
               if ( key != KeyCode.Escape ) {
                  GameInput.SetKey( m_controlType, m_listenSlot, key );
               }
               // The button is taken before m_listenSlot is reset, because KeyButton reads it and
               // would give the third button once it is -1.
               var button = KeyButton();
               m_listenSlot = -1;
               if ( onListening != null ) {
                  onListening( false, button.transform );
               }
               return;
            }
         }
      }

      // The key button listened on is what the options lift above their block panel, so the slots keep their order.
      private Button KeyButton() {
         return m_listenSlot == 0 ? _Control1 : m_listenSlot == 1 ? _Control2 : _Control3;
      }

      private static string KeyName( KeyCode key ) {
         return key == KeyCode.None ? "-" : key.ToString();
      }

   }

}
