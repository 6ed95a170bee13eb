/*
 * Shares a SceneTarget value between Behavior Designer tasks.
 */
using System;
using BehaviorDesigner.Runtime;

namespace rpg.bd.tasks
{
    [Serializable]
    public class SharedSceneTarget : SharedVariable<SceneTarget>
    {
    }
}
