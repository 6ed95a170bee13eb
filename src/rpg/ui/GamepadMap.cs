/*
 * Component with an empty Awake; it holds no state and does nothing at runtime.
 */
using rpg.gameitem;
using rpg.game;
using rpg.character;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   public class GamepadMap : MonoBehaviour {

      private void Awake() {

      }

   }
}
