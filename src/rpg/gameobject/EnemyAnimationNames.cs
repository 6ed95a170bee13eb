/*
 * Hashes Animator parameter names once, so lookups by hash avoid hashing the string each time.
 */
using UnityEngine;

namespace rpg.gameobject
{
    public static class EnemyAnimationNames
    {
        public static readonly int AttackIdleHash = Animator.StringToHash("AttackIdle");
        public static readonly int RunHash = Animator.StringToHash("Run");
    }
}
