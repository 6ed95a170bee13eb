/*
 * Rebuilds a row of control hints from a list of control types, one prefab copy per type, and
 * hides the panel when the list is null or empty.
 */
using UnityEngine;
using pellavel.unity;

namespace rpg.ui {

   /// <summary>
   /// Shows a hint for each of the current window's controls.
   /// </summary>
   public class ControlInfoPanel : MonoBehaviour {

      [SerializeField] private ControlInfo _InfoPrefab;
      [SerializeField] private Transform _Infos;

      public void UpdateInfos( ControlInfo.ControlType[] infos ) {
         // Counts down so each index still to visit stays valid if a child leaves at once.
         for ( int i = _Infos.childCount - 1; i >= 0; i-- ) {
            ObjectHelper.DestroyImmediate( _Infos.GetChild( i ) );
         }
         gameObject.SetActive( infos != null && infos.Length > 0 );
         if ( infos == null ) {
            return;
         }
         foreach ( var info in infos ) {
            var c = Instantiate( _InfoPrefab, _Infos );
            c.gameObject.SetActive( true );
            c.Init( info );
         }
      }

   }

}
