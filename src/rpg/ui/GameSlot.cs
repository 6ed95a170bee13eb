/*
 * A button slot in a game list. Init sets the label, an optional save index and save info, an
 * optional icon built from a hero texture, and the click callback that UI_OnButton invokes if it
 * is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   public class GameSlot : MonoBehaviour {

      [SerializeField] private Text _Text;
      [SerializeField] private Button _Button;
      [SerializeField] private Image _Icon;
      public Button button {
         get {
            return _Button;
         }
      }

      public Sprite icon {
         set {
            _Icon.sprite = value;
         }
      }
      /// <summary>
      /// -1 when the slot was initialised through an overload that takes no save.
      /// </summary>
      public int saveIndex { get; private set; }
      public App.IGameSaveInfo saveInfo { get; private set; }

      private Action m_onSlotClick;

      public void Init( string text, Action onClick ) {
         // The shorter overloads pass -1 as the save index and no save info.
         Init( text, -1, null, null, onClick );
      }

      public void Init( string text, Texture2D heroTexture, Action onClick ) {
         Init( text, -1, null, heroTexture, onClick );
      }

      public void Init( string text, int saveIndex, App.IGameSaveInfo saveInfo, Texture2D heroTexture, Action onClick ) {
         _Text.text = text;
         this.saveIndex = saveIndex;
         this.saveInfo = saveInfo;
         // Without a texture the icon keeps its current sprite. With one, each call creates a new
         // sprite covering the whole texture, pivoted at its bottom-left corner.
         if ( heroTexture ) {
            _Icon.sprite = Sprite.Create( heroTexture, new Rect( 0, 0, heroTexture.width, heroTexture.height ), Vector2.zero );
         }
         m_onSlotClick = onClick;
      }

      public void UI_OnButton() {
         if ( m_onSlotClick != null ) {
            m_onSlotClick();
         }
      }

   }

}
