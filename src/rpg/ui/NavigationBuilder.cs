/*
 * Sets explicit keyboard and gamepad neighbours on Unity Selectables. An instance collects the
 * interactable Selectables under a root in hierarchy order and chains each to the one before and
 * after, vertically or horizontally. The static setters change one direction of one Selectable,
 * and FixNavigationOnDelete rejoins a vertical chain around an item about to go. SelectFirst uses
 * the list from the last build.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   /// <summary>
   /// Links Selectables for keyboard and gamepad navigation: one neighbour at a time (static), or
   /// every Selectable under a root in hierarchy order.
   /// </summary>
   public class NavigationBuilder {

      public enum NavigationMode {
         Vertical,
         Horizontal,
      }

      private readonly GameObject m_root;
      private NavigationMode m_mode = NavigationMode.Vertical;
      /// <summary>
      /// Off by default, so a build skips Selectables on inactive objects.
      /// </summary>
      private bool m_includeNotActive;
      private Selectable[] m_selectables = new Selectable[0];

      public NavigationBuilder( GameObject root ) {
         m_root = root;
      }

      public void SetNavigationMode( NavigationMode mode ) {
         m_mode = mode;
      }

      public void SetIncludeNotActive( bool include ) {
         m_includeNotActive = include;
      }

      public void BuildNavigation( bool selectFirst ) {
         // Non-interactable ones are left out, so the chain links across them.
         m_selectables = m_root.GetComponentsInChildren< Selectable >( m_includeNotActive ).Where( s => s.interactable ).ToArray();
         for ( int i = 0; i < m_selectables.Length; i++ ) {
            var prev = i > 0 ? m_selectables[i - 1] : null;
            var next = i + 1 < m_selectables.Length ? m_selectables[i + 1] : null;
            // Only the two directions of the chosen mode are set; the other two keep their links.
            // The ends get null, so the chain stops there rather than wrapping.
            if ( m_mode == NavigationMode.Vertical ) {
               SetUp( m_selectables[i], prev );
               SetDown( m_selectables[i], next );
            } else {
               SetLeft( m_selectables[i], prev );
               SetRight( m_selectables[i], next );
            }
         }
         if ( selectFirst ) {
            SelectFirst();
         }
      }

      public void SelectFirst() {
         // Before any build the list is empty and nothing is selected.
         if ( m_selectables.Length > 0 ) {
            UI.Select( m_selectables[0] );
         }
      }

      public static void BuildNavigation( GameObject root, NavigationMode mode, bool selectFirst ) {
         var builder = new NavigationBuilder( root );
         builder.SetNavigationMode( mode );
         builder.BuildNavigation( selectFirst );
      }

      public static void SetUp( Selectable s, Selectable up ) {
         if ( !s ) {
            return;
         }
         var n = Explicit( s );
         // Navigation is a struct, so the change is made on a copy and assigned back; setting the
         // field alone would not reach the Selectable.
         n.selectOnUp = up;
         s.navigation = n;
      }

      public static void SetDown( Selectable s, Selectable down ) {
         if ( !s ) {
            return;
         }
         var n = Explicit( s );
         n.selectOnDown = down;
         s.navigation = n;
      }

      public static void SetLeft( Selectable s, Selectable left ) {
         if ( !s ) {
            return;
         }
         var n = Explicit( s );
         n.selectOnLeft = left;
         s.navigation = n;
      }

      public static void SetRight( Selectable s, Selectable right ) {
         if ( !s ) {
            return;
         }
         var n = Explicit( s );
         n.selectOnRight = right;
         s.navigation = n;
      }

      /// <summary>
      /// Links a Selectable's up and down neighbours to each other, so that navigation skips it
      /// once it is gone.
      /// </summary>
      public static void FixNavigationOnDelete( Selectable s ) {
         if ( !s ) {
            return;
         }
         var up = s.navigation.selectOnUp;
         var down = s.navigation.selectOnDown;
         // Each side is rewired only if it still points back at s. For A above s above B, A's down
         // becomes B and B's up becomes A; if s was first, B's up becomes null.
         if ( up && up.navigation.selectOnDown == s ) {
            SetDown( up, down );
         }
         if ( down && down.navigation.selectOnUp == s ) {
            SetUp( down, up );
         }
      }

      private static Navigation Explicit( Selectable s ) {
         var n = s.navigation;
         n.mode = Navigation.Mode.Explicit;
         return n;
      }

   }

}
