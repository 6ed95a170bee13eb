/*
 * Shares an EnemyAttack.State value between Behavior Designer tasks.
 */
using System;
using BehaviorDesigner.Runtime;

namespace rpg.bd.tasks
{
    [Serializable]
    public class SharedEnemyAttackState : SharedVariable<EnemyAttack.State>
    {
    }
}
