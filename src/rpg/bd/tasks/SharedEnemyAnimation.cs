/*
 * Shares an EnemyAnimationType value between Behavior Designer tasks.
 */
using System;
using BehaviorDesigner.Runtime;
using rpg.gameobject;

namespace rpg.bd.tasks
{
    [Serializable]
    public class SharedEnemyAnimation : SharedVariable<EnemyAnimationType>
    {
    }
}
