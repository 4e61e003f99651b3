/*
 * Chooses a spot for a tail attack when the dragon is too close to the opponent stored under
 * "opponent". If their XZ distance is below MinHitRange, the destination is MinHitRange units to
 * the opponent's right or left, picked at random, and is stored in the Destination variable.
 * Otherwise the node fails.
 */
using UnityEngine;
using RAIN.Action;
using RAIN.Core;
using RAIN.Serialization;
using RAIN.Representation;

namespace Beldavik.AI.Action
{
    using AI = RAIN.Core.AI;

    [RAINAction]
    public class DragonChoosePositionForTailAttack : RAINAction
    {
        [RAINSerializableField]
        public Expression Destination = new Expression();
        [RAINSerializableField]
        public Expression MinHitRange = new Expression();

        private float m_minHitRange;

        public DragonChoosePositionForTailAttack()
        {
        }

        public override void Start(AI ai)
        {
            m_minHitRange = this.MinHitRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
        }

        public override ActionResult Execute(AI ai)
        {
            GameObject target = ai.WorkingMemory.GetItem<GameObject>("opponent");

            if (target == null)
            {
                return ActionResult.FAILURE;
            }

            float distance = this.CalculateDistanceToTarget(ai.Body.transform.position, target.transform.position);

            // Failing at or beyond MinHitRange means no repositioning is needed.
            if (distance >= m_minHitRange)
            {
                return ActionResult.FAILURE;
            }

            // A Random.value at or below 0.5 chooses the opponent's right vector. With MinHitRange
            // 4, the point lies 4 units along target.right or its reverse.
            Vector3 destination = target.transform.position + target.transform.right * m_minHitRange * (Random.value <= 0.5f ? 1.0f : -1.0f);
            ai.WorkingMemory.SetItem<Vector3>(this.Destination.VariableName, destination);
            return ActionResult.SUCCESS;
        }

        private float CalculateDistanceToTarget(Vector3 self, Vector3 target)
        {
            target.y = self.y;
            return Vector3.Distance(self, target);
        }
    }
}
