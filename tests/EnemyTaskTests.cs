/*
 * Tests the enemy attack and spawn-amount behaviour tasks by running them one frame at a time on
 * objects built in code. EnemyRig builds an enemy with its components, a target placed at a given
 * point, and shared variables the test keeps so it can read the task's state after each frame. The
 * constructor swaps QHEvents.sendEvent for a recorder, and Dispose puts it back along with
 * App.game and destroys every object made. Timings assume 60 frames a second: 30 frames are half a
 * second, and a turn of 180 degrees a second is 3 degrees a frame.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using pellavel.behaviordesigner;
using rpg;
using rpg.bd;
using rpg.bd.tasks;
using rpg.game;
using rpg.gameitem;
using rpg.gameobject;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests.Bd
{
    // An enemy at the origin facing +z (radius 0.5, melee 1.5, ranged 8, interval 1 s) and a target of radius 0.5.
    class EnemyRig
    {
        public readonly GameObject enemy;
        public readonly GameObject targetObject;
        public readonly Pet target = new Pet { radius = 0.5f };
        public readonly Animator animator;
        public readonly Behavior behavior;
        /// <summary>
        /// The test holds this and the next two variables so it can read what the task wrote into
        /// them.
        /// </summary>
        public readonly SharedEnemyAttackState attackState = new SharedEnemyAttackState();
        public readonly SharedEnemyState state = new SharedEnemyState();
        public readonly SharedDouble lastAttackTime = new SharedDouble();
        /// <summary>
        /// Hash of the attack state's short name, compared with the animator's current state by
        /// attacking.
        /// </summary>
        public readonly int attackHash;

        public EnemyRig(Vector3 targetPosition, EnemyAnimationType animation = EnemyAnimationType.Melee, float maxAngle = 0f, bool dontRepeat = false, float meleeDistance = 1.5f)
        {
            // The enemy comes from the EnemyTaskTests resource, loaded through its EnemySounds
            // component.
            enemy = Object.Instantiate(Resources.Load<EnemySounds>("EnemyTaskTests")).gameObject;
            // enemy7 is the id the attack's sound event carries, as the first test checks.
            enemy.AddComponent<GameItemObject>().loid = "enemy7";
            enemy.AddComponent<Enemy_BD>().enemy = new Enemy { radius = 0.5f, attackInterval = 1f, meleeAttackDistance = meleeDistance, rangedAttackDistance = 8f };
            animator = enemy.AddComponent<Animator>();
            enemy.AddComponent<NavMeshAgent>();
            targetObject = new GameObject("Target");
            targetObject.transform.position = targetPosition;
            targetObject.AddComponent<Pet_BD>().pet = target;

            // Ten seconds back, far past the one-second interval, so the very first frame may
            // attack.
            lastAttackTime.Value = Time.time - 10.0;
            behavior = enemy.AddComponent<Behavior>();
            // Variable names must match the ones the task reads, and the last three hand the task
            // the same objects this rig keeps.
            behavior.SetVariable("_SceneTarget", new SharedSceneTarget { Value = new SceneTarget { target = target } });
            behavior.SetVariable("_AttackAnimation", new SharedEnemyAnimation { Value = animation });
            behavior.SetVariable("_AttackSound", new SharedEnemySound { Value = EnemySounds.SoundType.Attack });
            behavior.SetVariable("_FaceToTargetRotationSpeed", new SharedFloat { Value = 180f });
            behavior.SetVariable("_MaxAttackAngle", new SharedFloat { Value = maxAngle });
            behavior.SetVariable("_DontRepeat", new SharedBool { Value = dontRepeat });
            behavior.SetVariable("_LastAttackTime", lastAttackTime);
            behavior.SetVariable("_State", state);
            behavior.SetVariable("_AttackState", attackState);
            behavior.task = new EnemyAttack();
            // Melee plays Attack, and any other animation type plays RangedAttack.
            attackHash = Animator.StringToHash(animation == EnemyAnimationType.Melee ? "Attack" : "RangedAttack");
        }

        /// <summary>
        /// True while layer 0's current state is the attack animation.
        /// </summary>
        public bool attacking { get { return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == attackHash; } }

        public void EndAnimation()
        {
            // Jumping to AttackIdle is what the tests use to end a swing.
            animator.Play("AttackIdle");
        }
    }

    [Collection("Unity")]
    public class EnemyTaskTests : System.IDisposable
    {
        /// <summary>
        /// Each event the tasks send, as id, type and payload, kept here instead of being sent.
        /// </summary>
        readonly List<(string, QHEventType, object)> m_sent = new List<(string, QHEventType, object)>();
        readonly List<GameObject> m_objects = new List<GameObject>();
        readonly System.Action<string, QHEventType, object> m_sendEvent = QHEvents.sendEvent;
        /// <summary>
        /// Saved at construction so Dispose can restore it after SpawnAmount replaces App.game.
        /// </summary>
        readonly Game m_game = App.game;

        public EnemyTaskTests()
        {
            QHEvents.sendEvent = (id, type, p) => m_sent.Add((id, type, p));
        }

        public void Dispose()
        {
            QHEvents.sendEvent = m_sendEvent;
            App.game = m_game;
            m_objects.ForEach(Object.DestroyImmediate);
        }

        /// <summary>
        /// Builds a rig and registers both of its objects for destruction in Dispose.
        /// </summary>
        EnemyRig Rig(Vector3 targetPosition, EnemyAnimationType animation = EnemyAnimationType.Melee, float maxAngle = 0f, bool dontRepeat = false, float meleeDistance = 1.5f)
        {
            var rig = new EnemyRig(targetPosition, animation, maxAngle, dontRepeat, meleeDistance);
            m_objects.Add(rig.enemy);
            m_objects.Add(rig.targetObject);
            return rig;
        }

        [Fact]
        public void EnemyAttacksInRange_SpawnAmountScales()
        {
            // Centre 2 away leaves a gap of 2 - 0.5 - 0.5 = 1 between the two radii, inside melee
            // 1.5.
            var rig = Rig(new Vector3(0f, 0f, 2f));
            PlayerLoop.RunFrame();
            Assert.Equal(EnemyAttack.State.Attack, rig.attackState.Value);
            Assert.Equal(EnemyState.Melee, rig.state.Value);
            Assert.True(rig.attacking);
            Assert.Equal(TaskStatus.Running, rig.behavior.ExecutionStatus);
            // Exactly one event: the attack sound from enemy7, sent as the sound type's int.
            Assert.Equal(("enemy7", QHEventType.M2O_EnemyPlaySound, (object)(int)EnemySounds.SoundType.Attack), Assert.Single(m_sent));

            // 5 x 1.5 for two heroes, truncated.
            Assert.Equal(7, SpawnAmount(5, 2));
        }

        [Fact]
        public void TurnsTowardTargetBeyondMaxAngle_BeforeAttacking()
        {
            // Target on +x, 90 degrees off the facing, with 20 degrees allowed.
            var rig = Rig(new Vector3(2f, 0f, 0f), maxAngle: 20f);
            PlayerLoop.RunFrame();
            Assert.Equal(EnemyAttack.State.FaceTarget, rig.attackState.Value);
            Assert.False(rig.attacking);
            int frames = 1;
            // Counts the frames spent facing, capped at 120 so a turn that never finishes fails
            // the test instead of looping.
            while (rig.attackState.Value == EnemyAttack.State.FaceTarget && frames++ < 120)
            {
                PlayerLoop.RunFrame();
            }
            // 3 degrees a frame until the last 20 of the 90.
            Assert.InRange(frames, 24, 26);
            Assert.Equal(EnemyAttack.State.Attack, rig.attackState.Value);
            Assert.True(rig.attacking);
            Assert.InRange(Vector3.Angle(rig.enemy.transform.forward, Vector3.right), 0f, 20f);
        }

        [Fact]
        public void Interval_CountsFromTheDamageEvent()
        {
            var rig = Rig(new Vector3(0f, 0f, 2f));
            // 31 frames into the swing, about half a second.
            PlayerLoop.RunFrames(31);
            // The damage event stores this frame's time as the last attack time, which the
            // interval counts from.
            rig.behavior.SendEvent("OnAnimationDamage");
            Assert.Equal(Time.time, rig.lastAttackTime.Value, 4);
            PlayerLoop.RunFrames(30);
            rig.EndAnimation();
            // Half a second after the damage frame, and a second after the swing began.
            PlayerLoop.RunFrame();
            Assert.Equal(EnemyAttack.State.Idle, rig.attackState.Value);
            // The idle check above fell 31 frames after the damage; 28 more make 59 frames, about
            // 0.98 s, still idle, and two more reach 61 frames, past one second, so the next swing
            // starts. Counted from the swing's start, 90 frames would already have passed.
            PlayerLoop.RunFrames(28);
            Assert.Equal(EnemyAttack.State.Idle, rig.attackState.Value);
            PlayerLoop.RunFrames(2);
            Assert.Equal(EnemyAttack.State.Attack, rig.attackState.Value);
        }

        [Fact]
        public void Fails_OutOfRange_AndWithoutLiveTarget()
        {
            // Centre 2.6 away leaves a gap of 1.6, beyond melee 1.5.
            var far = Rig(new Vector3(0f, 0f, 2.6f));
            var dead = Rig(new Vector3(0f, 0f, 2f));
            // The second target is in range but not alive.
            dead.target.alive = false;
            PlayerLoop.RunFrame();
            Assert.Equal(TaskStatus.Failure, far.behavior.ExecutionStatus);
            Assert.False(far.attacking);
            Assert.Equal(TaskStatus.Failure, dead.behavior.ExecutionStatus);
            // The failed start leaves the attack state at None.
            Assert.Equal(EnemyAttack.State.None, dead.attackState.Value);
        }

        [Fact]
        public void DontRepeat_SucceedsWhenTheAttackEnds()
        {
            var rig = Rig(new Vector3(0f, 0f, 2f), dontRepeat: true);
            // Ten frames in, the task still runs; with dontRepeat it succeeds at the animation's
            // end instead of waiting for the next swing.
            PlayerLoop.RunFrames(10);
            Assert.Equal(TaskStatus.Running, rig.behavior.ExecutionStatus);
            rig.EndAnimation();
            PlayerLoop.RunFrame();
            Assert.Equal(TaskStatus.Success, rig.behavior.ExecutionStatus);
            Assert.Equal(EnemyAttack.State.None, rig.attackState.Value);
            Assert.Equal(EnemyState.None, rig.state.Value);
        }

        [Fact]
        public void RangedMinimumDistance_IsScaledTwice()
        {
            // Melee 2: the ranged minimum gap is 2 x 0.9 x 0.9 = 1.62, not 1.8.
            var inside = Rig(new Vector3(0f, 0f, 2.7f), EnemyAnimationType.RangedAttack, meleeDistance: 2f);
            // Gap 2.6 - 1 = 1.6 is under 1.62, so this ranged attack fails, while the first rig's
            // 1.7 passes.
            var tooClose = Rig(new Vector3(0f, 0f, 2.6f), EnemyAnimationType.RangedAttack, meleeDistance: 2f);
            PlayerLoop.RunFrame();
            Assert.Equal(EnemyState.RangedAttack, inside.state.Value);
            Assert.True(inside.attacking);
            Assert.Equal(TaskStatus.Failure, tooClose.behavior.ExecutionStatus);
        }

        /// <summary>
        /// Runs CalculateSpawnAmount once on a new Game with the given number of heroes and returns
        /// what the task wrote into _ResultSpawnAmount; Dispose puts the earlier App.game back.
        /// </summary>
        int SpawnAmount(int baseAmount, int heroes)
        {
            App.game = new Game();
            for (int i = 0; i < heroes; i++)
            {
                App.game.heroes.Add(new Hero());
            }
            var spawner = new GameObject("Spawner");
            m_objects.Add(spawner);
            var result = new SharedInt();
            var behavior = spawner.AddComponent<Behavior>();
            behavior.SetVariable("_BaseSpawnAmount", new SharedInt { Value = baseAmount });
            behavior.SetVariable("_ResultSpawnAmount", result);
            behavior.task = new CalculateSpawnAmount();
            // A single frame must be enough: the task has to report Success right away.
            PlayerLoop.RunFrame();
            Assert.Equal(TaskStatus.Success, behavior.ExecutionStatus);
            return result.Value;
        }
    }
}
