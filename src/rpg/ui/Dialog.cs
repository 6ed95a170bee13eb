/*
 * Drives a conversation panel. ReinitDialog resets it for one hero and one NPC. SetSpeech then
 * sends each incoming speech either to the main text or to one of up to three answer slots, filled
 * in arrival order. Next hands the chosen answer's sender ID to the callback given to ReinitDialog
 * and hides the answers. Only a dialog owned by a local hero accepts button clicks and number-key
 * shortcuts. Spoken lines go into the journal conversation, and objects tracked in m_toDestroy are
 * destroyed by Clear, which runs on reinit, on hide and on close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   public class Dialog : MonoBehaviour {

      /// <summary>
      /// One answer option: its speech parameters are kept so the text can be logged when chosen,
      /// and its sender ID is what Next passes to the callback.
      /// </summary>
      class Speech {
         public game.QHEvents.DialogSpeechParams param;
         public string senderID;

      }

      [SerializeField] private DialogAnswer _AnswerText1;
      [SerializeField] private DialogAnswer _AnswerText2;
      [SerializeField] private DialogAnswer _AnswerText3;

      [SerializeField] private Text _HeroName;
      [SerializeField] private Image _HeroIcon;
      [SerializeField] private Text _NPCName;

      [SerializeField] private RectTransform _NPCIcon;
      [SerializeField] private Text _Text;

      [SerializeField] private Button _ButtonNext;
      [SerializeField] private GameObject _Back;
      [SerializeField] private Animator _Animator;

      [SerializeField] private UnityEngine.Events.UnityEvent _OpenDialogActions;
      [SerializeField] private UnityEngine.Events.UnityEvent _ShowDialogActions;
      [SerializeField] private UnityEngine.Events.UnityEvent _CloseDialogActions;

      [SerializeField] private bool _ExperienceDialog;
      /// <summary>
      /// Components whose whole game objects Clear destroys; LoadIcon adds the NPC icon here and
      /// subclasses add their own created UI.
      /// </summary>
      protected List<Component> m_toDestroy = new List<Component>();

      /// <summary>
      /// One entry per answer slot, indexed like _AnswerText1 to _AnswerText3; Awake fills every
      /// entry, so none is null.
      /// </summary>
      private Speech[] m_speeches = new Speech[3];
      /// <summary>
      /// Set by ReinitDialog; both Next overloads invoke it without a null check, so they rely on
      /// ReinitDialog having run first.
      /// </summary>
      private Action<string> m_next;
      private NavigationBuilder m_navigation;
      /// <summary>
      /// Index of the answer slot the next non-branch speech fills; only ReinitDialog resets it to
      /// 0.
      /// </summary>
      private int m_speechIndex;
      /// <summary>
      /// True when the dialog's hero is a local hero; it gates keyboard input, the next button and
      /// the answer slots.
      /// </summary>
      private bool m_dialogOwner;

      private game.Journal.Conversation m_conversation;
      private IInputActions m_input;
      private GameObject m_prevSelection;

      private void Awake ( ) {
         m_navigation = new NavigationBuilder( gameObject );
         m_navigation.SetNavigationMode( NavigationBuilder.NavigationMode.Vertical );
         m_navigation.SetIncludeNotActive( true );

         for ( int i = 0; i < m_speeches.Length; i++ ) {
            m_speeches[i] = new Speech();
         }
      }


      /// <summary>
      /// Ignores indexes outside 0 to 2 and answer slots that are unassigned or inactive, so a
      /// click on a hidden answer does nothing; otherwise logs the answer, reports its sender and
      /// hides all answers.
      /// </summary>
      public void Next ( int index ) {
         if ( index < 0 || index > 2 ) {
            return;
         }

         switch ( index ) {
            case 0:
               if ( !_AnswerText1 || !_AnswerText1.gameObject.activeSelf ) {
                  return;
               }
               break;
            case 1:
               if ( !_AnswerText2 || !_AnswerText2.gameObject.activeSelf ) {
                  return;
               }
               break;
            case 2:
               if ( !_AnswerText3 || !_AnswerText3.gameObject.activeSelf ) {
                  return;
               }
               break;
         }

         // Example: index 1 uses m_speeches[1], which the second non-branch SetSpeech after
         // ReinitDialog filled.
         Speech s = m_speeches[ index ];
         AddToJournal( s.param.actorHero, s.param.text );

         m_next( s.senderID );
         HideAnswers();
      }

      /// <summary>
      /// Continue without choosing an answer: the callback receives null as the sender ID.
      /// </summary>
      public void Next ( ) {
         m_next( null );
         HideAnswers();
      }

      /// <summary>
      /// The current selection is saved so Close can restore it.
      /// </summary>
      public void Open() {
         m_prevSelection = UI.selectedGameObject;
         _Back.SetActive( true );
         gameObject.SetActive( true );
         
         _OpenDialogActions.Invoke();
         
         UpdateNavigation();
      }

      /// <summary>
      /// Showing saves the selection and fires the show actions; hiding runs Clear and then
      /// restores the saved selection.
      /// </summary>
      public void SetVisible( bool visible ) {
         if ( visible ) {
            m_prevSelection = UI.selectedGameObject;
         }

         gameObject.SetActive( visible );
         _Back.SetActive( visible );

         if ( visible ) {
            _ShowDialogActions.Invoke();
         } else {
            Clear();
         }

         if ( !visible ) {
            UI.Select( m_prevSelection );
         }
      }

      /// <summary>
      /// Unlike SetVisible(false), this leaves this game object active and only hides the backdrop;
      /// close actions run before the cleanup.
      /// </summary>
      public void Close() {
         _CloseDialogActions.Invoke();

         _Back.SetActive( false );
         Clear();
         UI.Select( m_prevSelection );
      }

      /// <summary>
      /// Number-key shortcuts, only for the owning local hero with an input; at most one answer per
      /// frame, with answer 1 winning over 2 and 2 over 3 when several are down.
      /// </summary>
      public void ManualUpdate( float dt ) {
         if ( m_dialogOwner && m_input != null ) {
            if ( m_input.dialogAnswer1.down ) {
               if ( _AnswerText1 && _AnswerText1.gameObject.activeSelf ) {
                  _AnswerText1.SelectAnswer();
               }
            } else if ( m_input.dialogAnswer2.down ) {
               if ( _AnswerText2 && _AnswerText2.gameObject.activeSelf ) {
                  _AnswerText2.SelectAnswer();
               }
            } else if ( m_input.dialogAnswer3.down ) {
               if ( _AnswerText3 && _AnswerText3.gameObject.activeSelf ) {
                  _AnswerText3.SelectAnswer();
               }
            }
         }
      }

      /// <summary>
      /// Destroys the tracked components' game objects, skipping any already destroyed, and drops
      /// the conversation so AddToJournal stops logging.
      /// </summary>
      private void Clear() {
         foreach ( Component c in m_toDestroy ) {
            if ( c ) {
               GameObject.Destroy( c.gameObject );
            }
         }
         m_toDestroy.Clear();

         m_conversation = null;
      }

      /// <summary>
      /// Null data leaves the dialog untouched. Clear runs before the new conversation is stored,
      /// because Clear sets m_conversation to null.
      /// </summary>
      public void ReinitDialog( game.QHEvents.StartDialogParams data, game.Journal.Conversation conversation, Action<string> next ) {
         if ( data == null ) {
            return;
         }

         Clear();

         m_conversation = conversation;
         m_next = next;
         m_speechIndex = 0;
         m_dialogOwner = App.game.IsLocalHero( data.heroID );
         
         // Non-owners get no input, so ManualUpdate does nothing for them; owners read the player
         // input at their local hero index.
         m_input = m_dialogOwner ? GameInput.GetPlayerInput( App.game.GetLocalHeroIndex( data.heroID ) ) : null;

         if ( _HeroIcon ) {
            _HeroIcon.sprite = HeroCustomisationTextures.GetFullSprite( data.heroID );
         }

         // The loaded icon is tracked in m_toDestroy, so the next Clear removes it.
         LoadIcon( data.npcIcon, _NPCIcon );

         if ( _HeroName ) {
            _HeroName.text = GameHelpers.GetHeroName( data.heroID );
         }
         if ( _NPCName ) {
            _NPCName.text = Localization.GetNPCName( App.aliases.GetID( data.npcID ) );
         }
         if ( _ButtonNext ) {
            _ButtonNext.interactable = m_dialogOwner;
         }
         if ( _AnswerText1 ) {
            _AnswerText1.SetDialogOwner( m_dialogOwner );
         }
         if ( _AnswerText2 ) {
            _AnswerText2.SetDialogOwner( m_dialogOwner );
         }
         if ( _AnswerText3 ) {
            _AnswerText3.SetDialogOwner( m_dialogOwner );
         }

         // Answers start hidden; SetSpeech shows each slot as it fills it.
         HideAnswers();
      }

      /// <summary>
      /// A branch speech, or any speech when no first answer slot is assigned, replaces the main
      /// text and is logged at once. Other speeches fill answer slots in order and are logged only
      /// when chosen in Next. A fourth answer hits default and is dropped before anything is
      /// stored. Example: three non-branch speeches after ReinitDialog fill slots 1 to 3 and leave
      /// m_speechIndex at 3.
      /// </summary>
      public void SetSpeech( game.QHEvents.DialogSpeechParams speech, string senderID ) {
         if ( speech == null ) {
            return;
         }

         if ( _AnswerText1 == null || speech.branch ) {
            SetText( _Text, speech.text );
            UpdateNavigation();
            AddToJournal( speech.actorHero, speech.text );
            return;
         }

         switch ( m_speechIndex ) {
            case 0:
               SetText( _AnswerText1, speech.text );
               break;
            case 1:
               SetText( _AnswerText2, speech.text );
               break;
            case 2:
               SetText( _AnswerText3, speech.text );
               break;
            default:
               return;
         }

         Speech s = m_speeches[ m_speechIndex ];
         s.param = speech;
         s.senderID = senderID;

         // Navigation is rebuilt after each new slot so the newly shown answer can be reached, and
         // focus moves to the first entry.
         UpdateNavigation();

         m_speechIndex++;
      }

      /// <summary>
      /// Text passes through Localization.GetLocationText; activating the target is what shows a
      /// hidden answer slot.
      /// </summary>
      private void SetText( Text t, string text ) {
         if ( !t ) {
            return;
         }

         t.text = Localization.GetLocationText( text );
         t.gameObject.SetActive( true );
      }

      private void SetText( DialogAnswer t, string text ) {
         if ( !t ) {
            return;
         }
         t.SetText( Localization.GetLocationText( text ) );
         t.gameObject.SetActive( true );
      }

      private void HideAnswers() {
         Hide( _AnswerText1 );
         Hide( _AnswerText2 );
         Hide( _AnswerText3 );
      }

      private void Hide( MonoBehaviour mb ) {
         if ( mb ) {
            mb.gameObject.SetActive( false );
         }
      }

      private void UpdateNavigation() {
         m_navigation.BuildNavigation( true );
         m_navigation.SelectFirst();

      }
      /// <summary>
      /// The result of LoadUIIcon is added even if null; Clear skips null entries.
      /// </summary>
      private void LoadIcon( string path, RectTransform parent ) {
         RectTransform icon = GameHelpers.LoadUIIcon( path, parent );
         m_toDestroy.Add( icon );
      }

      /// <summary>
      /// Logging stops at the first of four checks: experience dialog, no conversation, road level,
      /// or empty text.
      /// </summary>
      private void AddToJournal( bool hero, string speech ) {
         if ( _ExperienceDialog ) {
            return;
         }
         if ( m_conversation == null ) {
            return;
         }

         if ( game.Game.IsRoadLevel( App.game.currentLocationID ) ) {
            return;
         }

         if ( String.IsNullOrEmpty( speech ) ) {
            return;
         }

         m_conversation.AddSpeech( new game.Journal.Speech( hero, speech ) );
      }

   }

}
