/*
 * Bakes explored fog-of-war cells into a square texture. Init, which takes effect once, creates
 * the texture, a disabled orthographic camera looking straight down over the bounds, and a pool of
 * marker objects. SetPoint records newly visited positions in FogOfWarData and marks the texture
 * stale. UpdateTexture re-renders only when the texture is stale: it clears to transparent, places
 * markers at every explored cell centre in batches of the pool size, renders each batch onto the
 * same target, and copies the result into the texture.
 */
using UnityEngine;
using System.Collections.Generic;
using rpg.game;
using pellavel.unity;

namespace rpg.ui {

   public class FogOfWarRender {

      public Texture texture {
         get {
            return m_texture;
         }
      }

      /// <summary>
      /// Calls after a successful Init are ignored, even with other arguments. If a marker fails to
      /// instantiate, m_initialized stays false and every public method remains a no-op.
      /// </summary>
      public void Init ( Bounds bounds, int textureSize, FogOfWarData fogOfWarData ) {
         if ( m_initialized ) {
            return;
         }

         m_bounds = bounds;
         m_fogOfWarData = fogOfWarData;

         m_texture = new Texture2D( textureSize, textureSize, TextureFormat.ARGB32, false );
         if ( !m_texture ) {
            return;
         }
         m_texture.wrapMode = TextureWrapMode.Clamp;

         var root = new GameObject( "@FogOfWarRenderer" );
         // With bounds centred at height 0, the camera at y 120 sees from y 119 down to y 20, so
         // markers at y 101 are inside that range and markers moved to y 1000 are behind the
         // camera.
         root.transform.position = bounds.center + new Vector3( 0, HEIGHT + 20, 0 );
         root.transform.rotation = Quaternion.LookRotation( Vector3.down );

         for ( int i = 0; i < ZONE_OBJ_COUNT; ++i ) {
            var obj = GameObject.Instantiate( GlobalParams.map.fogOfWarPlayer );
            if ( !obj ) {
               return;
            }

            m_zoneObjects.Add( obj.transform );
            obj.transform.SetParent( root.transform );
         }

         m_camera = root.AddComponent<Camera>();
         m_camera.orthographic = true;
         m_camera.aspect = 1;
         // Orthographic size is half the view height; taking the larger of the x and z extents
         // makes the square view cover the whole bounds.
         m_camera.orthographicSize = Mathf.Max( bounds.extents.x, bounds.extents.z );
         m_camera.cullingMask = Layers.ToMask( Layers.fogOfWarRender );
         m_camera.nearClipPlane = 1;
         m_camera.farClipPlane = HEIGHT;
         // Depth-only clearing lets successive batch renders add up on one target; Render switches
         // to a solid clear only for its first pass.
         m_camera.clearFlags = CameraClearFlags.Depth;
         // Disabled so it renders only when Render calls it.
         m_camera.enabled = false;

         m_initialized = true;
      }


      public void UpdateTexture() {
         if ( !m_initialized ) {
            return;
         }
         if ( m_textureUpToDate ) {
            return;
         }
         DoUpdateTexture();
      }

      /// <summary>
      /// Positions already recorded are ignored, so revisiting explored ground does not trigger a
      /// re-render.
      /// </summary>
      public void SetPoint( Vector3 pos ) {
         if ( !m_initialized ) {
            return;
         }

         var position = new Position( pos );
         if ( m_fogOfWarData.CheckPosition( position ) ) {
            return;
         }

         m_fogOfWarData.AddPosition( position );

         m_textureUpToDate = false;
      }

      private void DoUpdateTexture() {
         // Temporary target the size of the texture with a 24-bit depth buffer; it is released
         // once its pixels are copied.
         var rt = RenderTexture.GetTemporary( m_texture.width, m_texture.height, 24, RenderTextureFormat.Default );
         if ( !rt ) {
            return;
         }

         rt.wrapMode = TextureWrapMode.Clamp;
         m_camera.targetTexture = rt;
         Render();

         // ReadPixels reads from the active render texture, so the target is made active for the
         // copy and reset afterwards.
         RenderTexture.active = rt;
         m_texture.ReadPixels( new Rect( 0, 0, rt.width, rt.height ), 0, 0 );
         m_texture.Apply( false, false );
         RenderTexture.active = null;

         m_camera.targetTexture = null;
         RenderTexture.ReleaseTemporary( rt );

         m_textureUpToDate = true;
      }

      /// <summary>
      /// The first render clears the target to transparent black; the point batches are then drawn
      /// over it without clearing.
      /// </summary>
      private void Render() {
         m_camera.clearFlags = CameraClearFlags.SolidColor;
         m_camera.backgroundColor = new Color( 0, 0, 0, 0 );
         m_camera.Render();
         m_camera.clearFlags = CameraClearFlags.Depth;

         BeginRenderPoints();

         Position pos = new Position();
         
         // Cells are visited row by row from the minimum corner, at cell centres. Example:
         // cellSize 2 and a bounds minimum x of -10 give a first centre x of -9.
         pos.z = m_bounds.min.z + m_fogOfWarData.cellSize * 0.5f;
         for ( int y = 0; y < m_fogOfWarData.sizeY; ++y ) {
            pos.x = m_bounds.min.x + m_fogOfWarData.cellSize * 0.5f;
            for ( int x = 0; x < m_fogOfWarData.sizeX; ++x ) {
               if ( m_fogOfWarData.CheckPosition( pos ) ) {
                  RenderPoint( pos.asVector );
               }
               pos.x += m_fogOfWarData.cellSize;
            }
            pos.z += m_fogOfWarData.cellSize;
         }
         EndRenderPoints();
      }


      private void BeginRenderPoints() {
         m_curPoint = 0;
      }

      private void EndRenderPoints() {
         RenderPoints();
      }

      /// <summary>
      /// Markers fill up to the pool size; when all 32 are placed, the batch is rendered and the
      /// index restarts at 0.
      /// </summary>
      private void RenderPoint( Vector3 pos ) {
         SetPointPos( m_curPoint, pos );
         ++m_curPoint;
         if ( m_curPoint >= m_zoneObjects.Count ) {
            RenderPoints();
         }
      }

      /// <summary>
      /// Unused markers are moved away before rendering so that markers left from an earlier batch
      /// do not draw. Example: 40 explored cells give one full batch of 32, then 8 placed markers
      /// with 24 hidden.
      /// </summary>
      private void RenderPoints() {
         if ( m_curPoint == 0 ) {
            return;
         }

         for ( int i = m_curPoint; i < m_zoneObjects.Count; ++i ) {
            HideZoneObject( m_zoneObjects[i] );
         }

         m_camera.Render();
         m_curPoint = 0;
      }

      private void SetPointPos( int pointIndex, Vector3 pos ) {
         if ( pointIndex < 0 || pointIndex >= m_zoneObjects.Count ) {
            return;
         }
         // The height is fixed at HEIGHT + 1 whatever the input, which keeps the marker inside the
         // camera's clip range.
         pos.y = HEIGHT + 1;
         m_zoneObjects[pointIndex].position = pos;
      }

      private void HideZoneObject( Transform zobj ) {
         zobj.SetY( 1000 );
      }


      #region constants

      private const float HEIGHT = 100;
      private const int ZONE_OBJ_COUNT = 32;

      #endregion


      #region fields

      private Camera m_camera;
      private Texture2D m_texture;

      private List< Transform > m_zoneObjects = new List< Transform >( ZONE_OBJ_COUNT );
      private int m_curPoint;

      private Bounds m_bounds;
      private FogOfWarData m_fogOfWarData;
      private bool m_initialized;
      private bool m_textureUpToDate;
      #endregion
   }
}
