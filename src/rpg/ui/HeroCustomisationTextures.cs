/*
 * Caches one portrait sprite per hero instance ID. A miss finds the hero in the current game,
 * renders its customisation at 256 through a temporary render object, destroys that object and
 * wraps the texture in a sprite.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using pellavel.unity;

namespace rpg.ui {

   /// <summary>
   /// A hero's portrait as a sprite, rendered once from its customisation and kept by hero.
   /// </summary>
   public static class HeroCustomisationTextures {

      private static readonly Dictionary< string, Sprite > m_sprites = new Dictionary< string, Sprite >();

      public static Sprite GetFullSprite( string heroInstanceID ) {
         Sprite sprite;
         // A cached sprite that Unity has since destroyed reads as false here, so it is rendered
         // again.
         if ( m_sprites.TryGetValue( heroInstanceID, out sprite ) && sprite ) {
            return sprite;
         }
         var hero = App.game != null ? App.game.heroes.FirstOrDefault( h => h.instanceID == heroInstanceID ) : null;
         // No game or no matching hero gives null and caches nothing.
         if ( hero == null ) {
            return null;
         }
         var render = ObjectCreator.CreateHeroRender();
         render.Init( 256 );
         var texture = render.Render( hero.customisation );
         ObjectHelper.Destroy( render );
         if ( !texture ) {
            return null;
         }
         sprite = Sprite.Create( texture, new Rect( 0, 0, texture.width, texture.height ), Vector2.zero );
         m_sprites[heroInstanceID] = sprite;
         return sprite;
      }

   }

}
