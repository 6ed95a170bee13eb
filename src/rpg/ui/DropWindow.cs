/*
 * Lets the player choose how many of an item to drop. Reset sets the icon and a slider running
 * from 1 to the maximum, starting at the maximum; the label follows the slider, and UI_Drop passes
 * the integer value to drop. While the window is open, holding horizontal UI navigation moves the
 * slider with accelerating key repeat.
 */
using UnityEngine;
using UnityEngine.UI;

namespace rpg.ui {

   public class DropWindow : Window {

      [SerializeField] private Slider _AmountSlider;
      [SerializeField] private Text _Amount;
      [SerializeField] private Image _ItemIcon;
      [SerializeField] private Button _DropButton;
      [SerializeField] private Animator _Animator;

      public System.Action<int> drop;
      private float m_onChangeAmountTime;
      private int m_step;
      private int m_repeatCount;

      /// <summary>
      /// After the first single step, repeats wait 0.5 s, then fire every 0.15 s.
      /// </summary>
      private const float FIRST_REPEAT_INTERVAL = 0.5f;
      private const float REPEAT_INTERVAL = 0.15f;

      protected override void Awake() {
         base.Awake();
         Localization.LocalizeUI(gameObject);

         _AmountSlider.onValueChanged.AddListener(
            (value) => {
               _Amount.text = ((int) value).ToString();
            }
         );
      }

      public void Reset( Sprite icon, int maxAmount ) {
         _ItemIcon.sprite = icon;
         _AmountSlider.minValue = 1;
         _AmountSlider.maxValue = maxAmount;
         _AmountSlider.value = maxAmount;
      }


      protected override void OnOpenWindow() {
         _Animator.SetBool( "display", true );
         UI.Select( _DropButton );
      }

      protected override void OnCloseWindow() {
         _Animator.SetBool( "display", false );
      }

      public override void ManualUpdate( float dt ) {
         base.ManualUpdate( dt );

         if ( !open || UI.input == null ) {
            return;
         }

         // Releasing navigation resets the repeat state, so the next press starts again with a
         // single step.
         if ( !UI.input.uiNavigation.pressed ) {
            m_step = 0;
            m_repeatCount = 0;
            m_onChangeAmountTime = 0f;
            return;
         }

         float axis = UI.input.uiNavigation.axes.x;
         if ( Mathf.Abs( axis ) < 0.1f ) {
            return;
         }

         int change;
         // Stage 0 moves by 1 at once; stage 1 waits for the first interval; from stage 2 on, each
         // elapsed repeat interval moves by a delta that grows 1, 5, 25, then 100 as stages
         // advance.
         if ( m_step == 0 ) {
            change = 1;
            m_step++;
         } else {
            m_onChangeAmountTime += dt;
            if ( m_step == 1 ) {
               if ( m_onChangeAmountTime < FIRST_REPEAT_INTERVAL ) {
                  return;
               }
               m_step++;
               // Preloading one interval makes the first repeat fire as soon as the delay passes:
               // floor(0.15 / 0.15) = 1.
               m_onChangeAmountTime = REPEAT_INTERVAL;
            }

            // Example: 0.05 s carried plus dt 0.32 gives floor(0.37 / 0.15) = 2 repeats, with 0.07
            // s carried to the next frame.
            change = Mathf.FloorToInt( m_onChangeAmountTime / REPEAT_INTERVAL );
            m_repeatCount += change;
            m_onChangeAmountTime -= change * REPEAT_INTERVAL;

            // More than 5 repeats at one stage moves to the next stage; the counter restarts at 0,
            // so any excess is dropped.
            if ( m_repeatCount > 5 ) {
               m_step++;
               m_repeatCount = 0;
            }
            int delta;
            switch ( m_step ) {
               case 2: delta = 1; break;
               case 3: delta = 5; break;
               case 4: delta = 25; break;
               default: delta = 100; break;
            }

            // change is 0 in frames that gather less than one interval, which leaves the slider
            // where it is.
            change *= delta;
         }

         // The slider clamps the result to its min and max.
         if ( axis < 0f ) {
            _AmountSlider.value -= change;
         } else {
            _AmountSlider.value += change;
         }
      }

      public void UI_Drop() {
         if ( drop != null ) {
            drop( (int) _AmountSlider.value );
         }
      }

   }

}
