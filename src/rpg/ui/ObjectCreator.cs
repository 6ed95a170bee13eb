/*
 * Instantiates UI prefabs loaded by path from Resources under UI/, with one typed method per
 * prefab. Each goes through Create, which returns null if the prefab is missing and otherwise
 * activates the new copy, so prefabs stored inactive come out active.
 */
using UnityEngine;

namespace rpg.ui {

   /// <summary>
   /// Creates the game's UI parts from their prefabs under Resources/UI.
   /// </summary>
   public static class ObjectCreator {

      private static T Create< T >( string path ) where T : Component {
         // Resources.Load gives null when nothing of type T is at the path, and the check below
         // turns that into a null result.
         var prefab = Resources.Load< T >( "UI/" + path );
         if ( !prefab ) {
            return null;
         }
         // The copy has no parent; callers place it, as ControllerDisconnectedWindow.CreateWindow
         // does with SetParent.
         var obj = Object.Instantiate( prefab );
         obj.gameObject.SetActive( true );
         return obj;
      }

      public static OptionsWindow CreateOptions() {
         return Create< OptionsWindow >( "Options" );
      }

      public static ChangelogWindow CreateChangelog() {
         return Create< ChangelogWindow >( "Changelog" );
      }

      public static ControlSlot CreateControlSlot() {
         return Create< ControlSlot >( "ControlSlot" );
      }

      public static ControlInfoPanel CreateControlInfoPanel() {
         return Create< ControlInfoPanel >( "ControlInfoPanel" );
      }

      public static ControllerDisconnectedWindow CreateControllerDisconnectedWindow() {
         return Create< ControllerDisconnectedWindow >( "ControllerDisconnectedWindow" );
      }

      public static GamepadMap CreateGamepadMap( string gamepadMapName = null ) {
         // A null name adds nothing and loads UI/GamepadMap; a name such as Alt would load
         // UI/GamepadMapAlt.
         return Create< GamepadMap >( "GamepadMap" + gamepadMapName );
      }

      public static UserReportWindow CreateUserReportWindow() {
         return Create< UserReportWindow >( "UserReportWindow" );
      }

      public static HeroCustomisationRender CreateHeroRender() {
         return Create< HeroCustomisationRender >( "HeroRender" );
      }

      public static UIItem CreateSlotItem() {
         return Create< UIItem >( "SlotItem" );
      }

      public static UISlot CreateSlot() {
         return Create< UISlot >( "Slot" );
      }

      public static Tip CreateLoading() {
         return Create< Tip >( "Loading" );
      }

   }

}
