/*
 * Runs couch co-op setup: each keyboard input joins as a player and then picks a hero, one player
 * at a time. Join makes the new player m_selecting and asks selectHero for a list that leaves out
 * saves other players hold. The caller reports back through onHeroSelected and
 * onHeroSelectionDone. On the next ManualUpdate after that, the player is kept or dropped and
 * focus moves to Start. UI_Start hands each player with a hero to startGame as save index, input
 * and customisation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using rpg.gameitem;

namespace rpg.ui {

   /// <summary>
   /// Gathers up to four local players: an input joins with its submit (or UI_Join), then picks
   /// its hero through selectHero; start hands the players to startGame.
   /// </summary>
   public class StartCouchWindow : Window {

      [SerializeField] private Text[] _Players;
      [SerializeField] private Button _ButtonStart;

      public Action< int[] > selectHero;
      public Action< Tuple< int, IInputActions, Hero.Customisation? >[] > startGame;

      private class Player {
         public IInputActions input;
         public int saveIndex;
         public Hero.Customisation? customisation;
         public bool hasHero;
      }

      private const int MAX_PLAYERS = 4;

      private List< Player > m_players = new List< Player >();
      /// <summary>
      /// The player choosing a hero right now, or null; while set, no one else can join and Start
      /// is disabled.
      /// </summary>
      private Player m_selecting;
      private bool m_selectionDone;
      private bool m_survivalMode;

      public void SetSurvivalMode( bool survivalMode ) {
         m_survivalMode = survivalMode;
      }

      protected override void OnOpenWindow() {
         m_players.Clear();
         m_selecting = null;
         m_selectionDone = false;
         UpdateView();
      }

      public void UI_Join( int inputIndex ) {
         Join( GameInput.keyboardInputs[inputIndex] );
      }

      public void UI_Start() {
         if ( startGame == null || !m_players.Any( p => p.hasHero ) || m_selecting != null ) {
            return;
         }
         // The window is closed before startGame runs, and players still without a hero are left
         // out.
         var players = m_players.Where( p => p.hasHero ).Select( p => Tuple.Create( p.saveIndex, p.input, p.customisation ) ).ToArray();
         CloseWindow();
         startGame( players );
      }

      public void onHeroSelected( int saveIndex, Hero.Customisation? customisation ) {
         // A hero reported with no selection under way is ignored.
         if ( m_selecting == null ) {
            return;
         }
         m_selecting.saveIndex = saveIndex;
         m_selecting.customisation = customisation;
         m_selecting.hasHero = true;
         UpdateView();
      }

      public void onHeroSelectionDone() {
         // The selection ends before its hero may arrive (the list closes first), so a player
         // without a hero is dropped on the next update.
         m_selectionDone = true;
      }

      public override void ManualUpdate( float dt ) {
         base.ManualUpdate( dt );
         if ( m_selecting != null ) {
            // Waits for onHeroSelectionDone; a hero may already be set, but the player stays the
            // one selecting until then.
            if ( !m_selectionDone ) {
               return;
            }
            if ( !m_selecting.hasHero ) {
               m_players.Remove( m_selecting );
            }
            m_selecting = null;
            UpdateView();
            UI.Select( _ButtonStart );
            return;
         }
         // At most one input joins per tick; inputs that already joined are skipped.
         foreach ( var input in GameInput.keyboardInputs ) {
            if ( input.submit.down && !m_players.Any( p => p.input == input ) ) {
               Join( input );
               break;
            }
         }
      }

      private void Join( IInputActions input ) {
         if ( m_selecting != null || m_players.Count >= MAX_PLAYERS || m_players.Any( p => p.input == input ) ) {
            return;
         }
         m_selecting = new Player { input = input, saveIndex = -1 };
         m_selectionDone = false;
         m_players.Add( m_selecting );
         UpdateView();
         if ( selectHero != null ) {
            // In survival mode nothing is excluded; otherwise the saves already picked are, and
            // new heroes (-1) never are.
            selectHero( m_survivalMode ? new int[0] : m_players.Where( p => p.hasHero && p.saveIndex != -1 ).Select( p => p.saveIndex ).ToArray() );
         }
      }

      private void UpdateView() {
         for ( int i = 0; i < _Players.Length; i++ ) {
            string text = Localization.GetUIText( "press_to_join" );
            if ( i < m_players.Count ) {
               var p = m_players[i];
               // A player still choosing reads "...", one with save index 2 reads the save label
               // then 3, and one with a new hero the new-hero label, each after its number, as in
               // 2: ... .
               text = !p.hasHero ? "..." : p.saveIndex != -1 ? Localization.GetUIText( "save" ) + " " + ( p.saveIndex + 1 ) : Localization.GetUIText( "new_hero" );
            }
            _Players[i].text = ( i + 1 ) + ": " + text;
         }
         _ButtonStart.interactable = m_players.Any( p => p.hasHero ) && m_selecting == null;
      }

   }

}
