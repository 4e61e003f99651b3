/*
 * Chooses where a dragon should stand to bite the opponent stored under "opponent" in working
 * memory. Start reads the ranges and snapshots the wander anchor's position. Execute fails when
 * the dragon is already close enough. Otherwise it places the destination midway through the hit
 * range, on the line from the target through the dragon, clamps it to the wander radius around the
 * anchor, and stores it in the Destination variable.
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
    public class DragonChoosePositionForBiteAttack : RAINAction
    {
        [RAINSerializableField]
        public Expression Destination = new Expression();
        [RAINSerializableField]
        public Expression MinHitRange = new Expression();
        [RAINSerializableField]
        public Expression MaxHitRange = new Expression();
        [RAINSerializableField]
        public Expression WanderAnchor = new Expression();
        [RAINSerializableField]
        public Expression WanderRange = new Expression();
        [RAINSerializableField]
        public Expression CanMoveBackwards = new Expression();

        /// <summary>
        /// Null means there is no anchor and no clamping. The position is copied in Start, so an
        /// anchor that moves during the run is not followed.
        /// </summary>
        private Vector3? m_wanderAnchor;
        private float m_minHitRange;
        private float m_maxHitRange;
        private float m_wanderRange;
        private bool m_canMoveBackwards;

        public DragonChoosePositionForBiteAttack()
        {
        }

        public override void Start(AI ai)
        {
            GameObject wanderAnchorObject = this.WanderAnchor.Evaluate<GameObject>(ai.DeltaTime, ai.WorkingMemory);
            if (wanderAnchorObject != null)
            {
                m_wanderAnchor = wanderAnchorObject.transform.position;
            }
            else
            {
                m_wanderAnchor = null;
            }

            m_wanderRange = this.WanderRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
            m_minHitRange = this.MinHitRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
            m_maxHitRange = this.MaxHitRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
            m_canMoveBackwards = this.CanMoveBackwards.Evaluate<bool>(ai.DeltaTime, ai.WorkingMemory);
        }

        public override ActionResult Execute(AI ai)
        {
            GameObject target = ai.WorkingMemory.GetItem<GameObject>("opponent");

            if (target == null)
            {
                return ActionResult.FAILURE;
            }

            float distance = this.CalculateDistanceToTarget(ai.Body.transform.position, target.transform.position);

            // Failure here means no move is needed. Without CanMoveBackwards, any distance up to
            // max counts as in place; with it, being nearer than min also asks for a new spot.
            // With min 3, max 6 and distance 2, the node fails unless CanMoveBackwards is true.
            if (distance <= m_maxHitRange && (!m_canMoveBackwards || distance >= m_minHitRange))
            {
                return ActionResult.FAILURE;
            }

            Vector3 offset = ai.Body.transform.position - target.transform.position;
            offset.Normalize();
            // The destination sits at the middle of the range: min 3 and max 6 put it 4.5 units
            // from the target on the dragon's side. If the dragon and the target share one
            // position, the offset normalizes to zero and the destination is the target's
            // position.
            Vector3 destination = target.transform.position + offset * (m_minHitRange + m_maxHitRange) / 2.0f;

            if (m_wanderAnchor != null)
            {
                offset = destination - m_wanderAnchor.Value;
                // Clamping moves the point onto the anchor's circle along the same line. For
                // example, with the anchor at the origin and range 10, a destination of (20,0,0)
                // becomes (10,0,0). This check uses full 3D distance, height included.
                if (offset.magnitude > m_wanderRange)
                {
                    offset.Normalize();
                    destination = m_wanderAnchor.Value + offset * m_wanderRange;
                }
            }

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
