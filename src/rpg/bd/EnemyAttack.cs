/*
 * A Behavior Designer action that keeps an enemy or pet attacking the shared scene target. OnAwake
 * caches the range and cooldown from the Enemy_BD or Pet_BD component, and OnStart resets the task
 * and publishes the matching EnemyState. Each OnUpdate then runs a small state machine (None,
 * Idle, FaceTarget, Attack), using SelectState and SetState to pick the next phase and turning
 * toward the target as it goes. The cooldown runs from the "OnAnimationDamage" event, which stamps
 * the game time into both a local copy and the shared _LastAttackTime. The task fails when the
 * target is gone or an attack cannot start, and succeeds after a single attack when _DontRepeat is
 * set.
 */
using UnityEngine;
using pellavel;
using pellavel.unity;
using pellavel.behaviordesigner;
using pellavel.utils;
using rpg.gameobject;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg.game;
using rpg.gameitem;
using rpg.bd.tasks;
using UnityEngine.AI;

namespace rpg.bd
{
    [TaskCategory("Quest Hunter")]
    public class EnemyAttack : Action
    {
        /// <summary>
        /// Internal phase of the attack loop, mirrored into _AttackState. None means no phase has
        /// been chosen since OnStart, so the next OnUpdate selects one at once.
        /// </summary>
        public enum State
        {
            None,
            Attack,
            Idle,
            FaceTarget
        }

        [SharedRequired]
        [SerializeField] private SharedSceneTarget _SceneTarget;
        [SerializeField] private SharedEnemyAnimation _AttackAnimation;
        [SerializeField] private SharedEnemySound _AttackSound;
        /// <summary>
        /// A positive height turns on the line-of-sight check, cast from a point this far above the
        /// attacker; zero or less turns it off.
        /// </summary>
        [SerializeField] private SharedFloat _SightHeight;
        [SerializeField] private SharedBool _DontRepeat;
        [SharedRequired]
        [SerializeField] private SharedDouble _LastAttackTime;
        [SerializeField] private SharedFloat _FaceToTargetRotationSpeed;
        [SerializeField] private SharedBool _DoNotFaceOnAttack;
        /// <summary>
        /// Allowed angle in degrees between the attacker's forward and the target direction; zero
        /// or less disables the facing requirement.
        /// </summary>
        [SerializeField] private SharedFloat _MaxAttackAngle;
        [SharedRequired]
        [SerializeField] private SharedEnemyState _State;
        [SharedRequired]
        [SerializeField] private SharedEnemyAttackState _AttackState;


        /// <summary>
        /// Copied into the owner's "currentFireball" variable only when the published state is
        /// RangedAttack and the name is not empty.
        /// </summary>
        [SerializeField] private SharedString _Fireball;

        private Animator m_animator;
        private NavMeshAgent m_agent;
        private EnemySounds m_sounds;
        /// <summary>
        /// The Attack phase lasts exactly as long as the animator reports this state hash.
        /// </summary>
        private int m_attackStateHash;
        /// <summary>
        /// Null when the behavior tree has no "currentFireball" variable of type SharedString, in
        /// which case the fireball handling in OnStart is skipped.
        /// </summary>
        private SharedString m_currentFireball;

        // Cached from Attacker
        private string m_loid;
        /// <summary>
        /// These are gaps between the two bodies' edges, not centre distances; see the range check
        /// in SetState.
        /// </summary>
        private float m_maxDistance;
        private float m_minDistance;
        private float m_radius;
        private float m_attackInterval;

        private double m_lastAttackTime;

        private float m_rotationSpeed;
        private float m_maxAttackAngle;

        private bool m_checkInLineOfSight;
        private Vector3 m_lineOfSightUpShift;

        /// <summary>
        /// Guards against registering the handler twice, because OnStart runs every time the task
        /// starts; OnBehaviorComplete clears it.
        /// </summary>
        private bool m_registered;
        private bool m_initialized;

        private State m_state;

        /// <summary>
        /// Reads the Enemy_BD data first and the Pet_BD data second. It returns false and leaves
        /// every ref untouched when go is null or neither component has data. A melee attack's
        /// window runs from 0 to the melee distance. For a ranged attack it runs up to the ranged
        /// distance, starting at 0.9 times the melee distance for enemies and at the full melee
        /// distance for pets.
        /// </summary>
        public static bool GetAttackerParams(GameObject go, bool ranged, ref float radius, ref float minDistance, ref float maxDistance, ref float attackInterval)
        {
            if (!go)
            {
                return false;
            }

            var enemyObject = go.GetComponent<Enemy_BD>();
            var enemy = enemyObject?.enemy;
            if (enemy)
            {
                radius = enemy.radius;
                attackInterval = enemy.attackInterval;
                if (ranged)
                {
                    maxDistance = enemy.rangedAttackDistance;
                    // With melee 2 and ranged 10, an enemy's ranged window is [1.8, 10].
                    minDistance = enemy.meleeAttackDistance * 0.9f;
                }
                else
                {
                    maxDistance = enemy.meleeAttackDistance;
                    minDistance = 0f;
                }

                return true;
            }

            var petObject = go.GetComponent<Pet_BD>();
            var pet = petObject?.pet;
            if (pet)
            {
                radius = pet.radius;
                attackInterval = pet.attackInterval;
                if (ranged)
                {
                    maxDistance = pet.rangedAttackDistance;
                    minDistance = pet.meleeAttackDistance;
                }
                else
                {
                    maxDistance = pet.meleeAttackDistance;
                    minDistance = 0f;
                }

                return true;
            }

            return false;
        }

        public override void OnAwake()
        {
            m_loid = GetComponent<GameItemObject>().loid;

            // All three ranged animation types take the ranged distances; the rest use melee
            // distances.
            var ranged = _AttackAnimation.Value == EnemyAnimationType.RangedAttack ||
                         _AttackAnimation.Value == EnemyAnimationType.RangedAttack2 ||
                         _AttackAnimation.Value == EnemyAnimationType.InstantRangedAttack;

            // The return value is ignored. With neither component present the fields keep their
            // default of 0, so an Attack can only start when the edges touch or overlap.
            GetAttackerParams(gameObject, ranged, ref m_radius, ref m_minDistance, ref m_maxDistance, ref m_attackInterval);
            if (ranged)
            {
                // The minimum shrinks a second time here. An enemy with melee 2 therefore ends at
                // 2 × 0.9 × 0.9 = 1.62, and a pet at 2 × 0.9 = 1.8.
                m_minDistance *= 0.9f;
            }

            m_maxAttackAngle = _MaxAttackAngle.Value;

            m_sounds = GetComponent<EnemySounds>();
            m_animator = GetComponent<Animator>();
            m_agent = GetComponent<NavMeshAgent>();
            // The hash comes from the animation's string value, so it must match the animator
            // state name or the Attack phase ends on the next update.
            m_attackStateHash = Animator.StringToHash(_AttackAnimation.Value.GetStringValue());
            m_currentFireball = Owner.GetVariable("currentFireball") as SharedString;
        }

        public override void OnStart()
        {
            // The sight and rotation settings are read only on the first start; later changes to
            // those shared values are not picked up.
            if (!m_initialized)
            {
                m_checkInLineOfSight = _SightHeight.Value > 0f;
                m_lineOfSightUpShift = new Vector3(0f, _SightHeight.Value, 0f);
                m_rotationSpeed = _FaceToTargetRotationSpeed.Value;
                m_initialized = true;
            }

            // Resetting to None makes the first OnUpdate choose a phase immediately.
            m_state = State.None;

            if (!m_registered)
            {
                m_registered = true;
                Owner.RegisterEvent("OnAnimationDamage", OnAnimationDamage);
            }

            m_lastAttackTime = _LastAttackTime.Value;

            // Animation types not listed here leave _State unchanged.
            switch (_AttackAnimation.Value)
            {
                case EnemyAnimationType.Melee:
                case EnemyAnimationType.Melee2:
                    _State.Value = EnemyState.Melee;
                    break;

                case EnemyAnimationType.RangedAttack:
                case EnemyAnimationType.RangedAttack2:
                    _State.Value = EnemyState.RangedAttack;
                    break;

                case EnemyAnimationType.InstantRangedAttack:
                    _State.Value = EnemyState.InstantRangedAttack;
                    break;
            }

            // The fireball name is cleared first, so a non-ranged attack never leaves a stale name
            // behind.
            if (m_currentFireball != null)
            {
                m_currentFireball.Value = null;
                if (_State.Value == EnemyState.RangedAttack)
                {
                    if (!string.IsNullOrEmpty(_Fireball.Value))
                    {
                        m_currentFireball.Value = _Fireball.Value;
                    }
                }
            }

            if (m_agent)
            {
                // Clears any NavMesh path so the attacker is not still following an earlier move
                // order while it attacks.
                m_agent.ResetPath();
            }
        }

        /// <summary>
        /// Drops the animation event handler and clears the flag, so the next OnStart registers it
        /// again.
        /// </summary>
        public override void OnBehaviorComplete()
        {
            if (m_registered)
            {
                m_registered = false;
                Owner.UnregisterEvent("OnAnimationDamage", OnAnimationDamage);
            }

            base.OnBehaviorComplete();
        }

        /// <summary>
        /// Any failed phase selection ends the task with Failure, and a lost or dead target fails
        /// it before any state logic runs.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            var sceneTarget = _SceneTarget.Value;
            if (sceneTarget == null)
            {
                return TaskStatus.Failure;
            }

            var target = sceneTarget.target;
            if (!target || !target.alive)
            {
                return TaskStatus.Failure;
            }

            var dirToTarget = Helpers.GetDir3(transform.position, target.GetPosition());

            switch (m_state)
            {
                case State.None:
                    if (!SelectState(sceneTarget, dirToTarget))
                    {
                        return TaskStatus.Failure;
                    }
                    break;

                case State.Idle:
                    // Idle waits out the cooldown without rechecking facing. With the last attack
                    // at 10.0 and an interval of 1.5, it reselects at 11.5.
                    if (GameTime.gameTime >= m_lastAttackTime + m_attackInterval)
                    {
                        if (!SelectState(sceneTarget, dirToTarget))
                        {
                            return TaskStatus.Failure;
                        }
                    }
                    break;

                case State.FaceTarget:
                    // FaceTarget keeps turning through the rotation below and reselects once the
                    // angle is within limits.
                    if (!NeedFaceTarget(dirToTarget))
                    {
                        if (!SelectState(sceneTarget, dirToTarget))
                        {
                            return TaskStatus.Failure;
                        }
                    }
                    break;

                case State.Attack:
                    // The attack is over once the animator leaves the attack state. The task then
                    // succeeds outright if _DontRepeat is set, otherwise it reselects, usually
                    // landing in Idle because the damage event has just reset the cooldown.
                    if (AnimatorState.GetStateHash(m_animator) != m_attackStateHash)
                    {
                        if (_DontRepeat.Value)
                        {
                            return TaskStatus.Success;
                        }
                        if (!SelectState(sceneTarget, dirToTarget))
                        {
                            return TaskStatus.Failure;
                        }
                    }
                    break;
            }

            // RotateTowards takes radians per step, so the speed is treated as degrees per second:
            // 180 at a delta of 0.02 turns 3.6° per frame. Rotation is skipped only while
            // attacking with _DoNotFaceOnAttack set.
            if (!_DoNotFaceOnAttack.Value || m_state != State.Attack)
            {
                transform.forward = Vector3.RotateTowards(transform.forward, dirToTarget, m_rotationSpeed * Mathf.Deg2Rad * GameTime.gameDeltaTime, 0f);
            }

            return TaskStatus.Running;
        }

        /// <summary>
        /// Clears both shared states so other tasks stop seeing this attack as active.
        /// </summary>
        public override void OnEnd()
        {
            _State.Value = EnemyState.None;
            _AttackState.Value = State.None;
        }

        /// <summary>
        /// Facing takes priority over attacking, and attacking over idling. It returns false only
        /// when an Attack cannot start because the target is out of range or out of sight.
        /// </summary>
        private bool SelectState(SceneTarget target, Vector3 dirToTarget)
        {
            if (NeedFaceTarget(dirToTarget))
            {
                return SetState(State.FaceTarget, target);
            }
            if (GameTime.gameTime >= m_lastAttackTime + m_attackInterval)
            {
                return SetState(State.Attack, target);
            }
            return SetState(State.Idle, target);
        }

        /// <summary>
        /// With a limit of 30°, a target 45° off the forward axis needs facing, and one 20° off
        /// does not.
        /// </summary>
        private bool NeedFaceTarget(Vector3 dirToTarget)
        {
            if (m_maxAttackAngle > 0f)
            {
                var angle = Vector3.Angle(dirToTarget, transform.forward);
                return angle > m_maxAttackAngle;
            }
            return false;
        }

        private bool SetState(State state, SceneTarget target)
        {
            switch (state)
            {
                case State.Idle:
                    AnimatorState.SetState(m_animator, EnemyAnimationNames.AttackIdleHash);
                    break;

                case State.FaceTarget:
                    AnimatorState.SetState(m_animator, EnemyAnimationNames.RunHash);
                    break;

                case State.Attack:
                    {
                        // Gap between the two edges; a centre distance of 5 with radii 1 and 0.5
                        // gives 3.5, and overlapping edges give 0.
                        var dist = Mathf.Max(0f, Helpers.GetDist2(transform.position, target.GetPosition()) - target.target.radius - m_radius);
                        // With min 1.62 and max 10, a gap of 0.5 is too close and a gap of 12 too
                        // far, and both fail the task.
                        if (dist < m_minDistance || dist > m_maxDistance)
                        {
                            return false;
                        }

                        if (m_checkInLineOfSight && !IsTargetInLineOfSight.IsInLineOfSight(target, transform.position + m_lineOfSightUpShift))
                        {
                            return false;
                        }
                        AnimatorState.SetState(m_animator, m_attackStateHash);
                        // The sound is forwarded to QHEvents.SendM2O_EnemyPlaySound under this
                        // object's loid only when m_sounds.Play reports that it played.
                        if (m_sounds.Play(_AttackSound.Value))
                        {
                            QHEvents.SendM2O_EnemyPlaySound(m_loid, _AttackSound.Value);
                        }
                    }
                    break;
            }

            // The phase is stored and mirrored only on success, so a rejected Attack leaves the
            // previous phase in place.
            m_state = state;
            _AttackState.Value = m_state;

            return true;
        }

        /// <summary>
        /// Fired by the animation's damage event, so the cooldown runs from the hit frame rather
        /// than from the start of the swing.
        /// </summary>
        private void OnAnimationDamage()
        {
            m_lastAttackTime = GameTime.gameTime;
            _LastAttackTime.Value = m_lastAttackTime;
        }
    }
}
