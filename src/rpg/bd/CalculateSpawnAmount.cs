/*
 * Scales the base spawn count by the game's spawn multiplier and stores it, truncated toward zero,
 * in the shared result; for example 5 × 1.5 gives 7.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using rpg.gameobject;

namespace rpg.bd
{
    [TaskCategory("Quest Hunter")]
    public class CalculateSpawnAmount : Action
    {
        public SharedInt _BaseSpawnAmount;
        [SharedRequired]
        public SharedInt _ResultSpawnAmount;

        public override TaskStatus OnUpdate()
        {
            _ResultSpawnAmount.Value = (int) (_BaseSpawnAmount.Value * GameHelpers.GetSpawnMultiplier(App.game));

            return TaskStatus.Success;
        }
    }
}
