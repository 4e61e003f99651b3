/*
 * A fire-breath attack on the DragonAttack cycle. It begins as soon as an "opponent" is present in
 * working memory and uses the animation ID read once in Start. The body's CreatureHeadIK is
 * disabled from the moment the Attack trigger fires until the attack completes, then set back to
 * its earlier state.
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
    public class DragonFireBreathAttack : DragonAttack
    {
        [RAINSerializableField]
        public Expression AnimationID = new Expression();

        private int m_animationID;
        private bool m_wasHeadIKActive;

        public DragonFireBreathAttack()
        {
            
        }

        public override void Start(AI ai)
        {
            base.Start(ai);

            // The ID is read once per run, so changes to the expression's source during the attack
            // do not alter the ID sent to the Animator.
            m_animationID = this.AnimationID.Evaluate<int>(ai.DeltaTime, ai.WorkingMemory);
        }

        protected override bool CanInitiateAttack(AI ai)
        {
            GameObject target = ai.WorkingMemory.GetItem<GameObject>("opponent");

            if (target == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        protected override int GetAnimationID(AI ai)
        {
            return m_animationID;
        }

        protected override void OnAttackBegin(AI ai)
        {
            var headIK = ai.Body.GetComponent<CreatureHeadIK>();
            if (headIK != null)
            {
                // Saving the state before disabling it lets an IK that was already off stay off
                // after the attack.
                m_wasHeadIKActive = headIK.IsActive;
                headIK.IsActive = false;
            }
        }

        protected override void OnAttackEnd(AI ai)
        {
            var headIK = ai.Body.GetComponent<CreatureHeadIK>();
            if (headIK != null)
            {
                headIK.IsActive = m_wasHeadIKActive;
            }
        }
    }
}
