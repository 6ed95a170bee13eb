/*
 * Exposes a serialized LocalTouchProvider reference through a read-only property.
 */
using pellavel.ui;
using UnityEngine;

namespace rpg.ui {

   public class GameTouchProvider : MonoBehaviour {

      [SerializeField] private LocalTouchProvider _LocalTouchProvider;

      public LocalTouchProvider localTouchProvider {
         get {
            return _LocalTouchProvider;
         }
      }

   }

}
