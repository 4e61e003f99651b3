/*
 * A tail attack on the DragonAttack cycle that starts whenever working memory holds an "opponent",
 * with no range or facing test. For the length of the attack it switches off the body's
 * CreatureHeadIK. Afterwards it restores the active state the IK had before.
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
    public class DragonCircularTailAttack : DragonAttack
    {
        [RAINSerializableField]
        public Expression AnimationID = new Expression();

        private int m_animationID;
        private bool m_wasHeadIKActive;

        public DragonCircularTailAttack()
        {
            
        }

        public override void Start(AI ai)
        {
            base.Start(ai);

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
                // The previous state is remembered per attack, so OnAttackEnd puts back that value
                // instead of forcing the IK on.
                m_wasHeadIKActive = headIK.IsActive;
                headIK.IsActive = false;
            }
        }

        protected override void OnAttackEnd(AI ai)
        {
            // The component is looked up again rather than cached. When the body has no
            // CreatureHeadIK, both hooks do nothing.
            var headIK = ai.Body.GetComponent<CreatureHeadIK>();
            if (headIK != null)
            {
                headIK.IsActive = m_wasHeadIKActive;
            }
        }
    }
}
