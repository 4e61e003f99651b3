/*
 * A bite attack on the DragonAttack cycle. The animation ID and hit ranges are read once in Start.
 * The attack begins only if the opponent stored in working memory under the fixed key "opponent"
 * is within the hit range on the XZ plane and roughly in front.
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
    public class DragonBiteAttack : DragonAttack
    {
        [RAINSerializableField]
        public Expression AnimationID = new Expression();
        [RAINSerializableField]
        public Expression MinHitRange = new Expression();
        [RAINSerializableField]
        public Expression MaxHitRange = new Expression();

        private int m_animationID;
        private float m_minHitRange;
        private float m_maxHitRange;

        public DragonBiteAttack()
        {
            
        }

        public override void Start(AI ai)
        {
            base.Start(ai);

            m_animationID = this.AnimationID.Evaluate<int>(ai.DeltaTime, ai.WorkingMemory);
            m_minHitRange = this.MinHitRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
            m_maxHitRange = this.MaxHitRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
        }

        protected override bool CanInitiateAttack(AI ai)
        {
            // This uses a fixed working-memory key, not an expression field, so the opponent must
            // be stored under exactly "opponent".
            GameObject target = ai.WorkingMemory.GetItem<GameObject>("opponent");

            if (target == null)
            {
                return false;
            }

            float distance = this.CalculateDistanceToTarget(ai.Body.transform.position, target.transform.position);
            bool isFacingTarget = this.IsFacingTarget(ai.Body.transform, target.transform, 0.6f, 1.0f);
            // Both ends of the range are inclusive: with min 2 and max 5, distances from 2 to 5
            // pass. The facing cosine must also be at least 0.6, which is about 53 degrees from
            // forward.
            return (m_minHitRange <= distance) && (distance <= m_maxHitRange) && isFacingTarget;
        }

        protected override int GetAnimationID(AI ai)
        {
            return m_animationID;
        }
    }
}
