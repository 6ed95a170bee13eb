/*
 * Renders a hero's chosen hair, glasses, face and body sprites through a camera into a square
 * texture. Init allocates a temporary render texture and takes effect once. Render loads the four
 * sprites, renders with an alpha shader and returns a new Texture2D copy, or null when not
 * initialised or on an exception. Deinit, which also runs on destroy, releases the render texture
 * so that Init can run again.
 */
using UnityEngine;
using rpg.gameitem;
using pellavel;
using pellavel.unity;
using UnityEngine.UI;

namespace rpg.ui {

   public class HeroCustomisationRender : MonoBehaviour {

      [SerializeField] private Camera _Camera;
      [SerializeField] private Image _Hair;
      [SerializeField] private Image _Glasses;
      [SerializeField] private Image _Mask;
      [SerializeField] private Image _Body;

      private RenderTexture m_renderTexture;
      private bool m_initialized;

      public void Init( int textureSize ) {
         if ( m_initialized ) {
            return;
         }
         m_renderTexture = RenderTexture.GetTemporary( textureSize, textureSize, 24, RenderTextureFormat.Default );
         m_initialized = true;
      }

      public void Deinit() {
         if ( m_renderTexture ) {
            _Camera.targetTexture = null;
            RenderTexture.ReleaseTemporary( m_renderTexture );
            m_renderTexture = null;
         }
         m_initialized = false;
      }

      private void OnDestroy() {
         Deinit();
      }

      /// <summary>
      /// Each call returns a new Texture2D that the caller holds; only the render texture is reused
      /// between calls.
      /// </summary>
      public Texture2D Render( Hero.Customisation customisation ) {
         if ( !m_initialized ) {
            return null;
         }
         try {
            LoadImage( "hair", customisation.hair, _Hair );
            LoadImage( "glasses", customisation.glasses, _Glasses );
            LoadImage( "face", customisation.mask, _Mask );
            LoadImage( "body", customisation.body, _Body );

            _Camera.aspect = 1;
            _Camera.targetTexture = m_renderTexture;

            Shader alphaShader = Shader.Find( "Quest Hunter/UI Alpha Add" );
            _Camera.RenderWithShader( alphaShader, null );

            bool mip = false;
            RenderTexture.active = m_renderTexture;
            Texture2D savedTexture = new Texture2D( m_renderTexture.width, m_renderTexture.height, TextureFormat.ARGB32, mip );
            savedTexture.ReadPixels( new Rect( 0, 0, m_renderTexture.width, m_renderTexture.height ), 0, 0 );
            // With makeNoLongerReadable set to true, the returned texture's pixels can no longer
            // be read on the CPU.
            savedTexture.Apply( mip, true );
            RenderTexture.active = null;

            _Camera.targetTexture = null;

            return savedTexture;

         } catch ( System.Exception ex ) {
            LOG.Exception( "HeroCustomisationRender.Render:", ex );
            return null;
         }
      }

      /// <summary>
      /// The previous sprite is unloaded before the new one is loaded. The path uses a one-based
      /// index: hair index 0 loads UI/HeroCustom/HeroCustom_hair1.
      /// </summary>
      private void LoadImage( string type, int index, Image image ) {
         if ( !image || string.IsNullOrEmpty( type ) ) {
            return;
         }

         if ( image.sprite ) {
            Resources.UnloadAsset( image.sprite );
         }

         image.sprite = ResourceHelper.Load< Sprite >( string.Concat( "UI/HeroCustom/HeroCustom_", type, ( index + 1 ) ), false );
      }

   }

}
