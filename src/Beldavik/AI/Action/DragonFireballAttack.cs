/*
 * A fireball attack on the DragonAttack cycle. It starts whenever working memory holds an
 * "opponent", with no range or facing check, and sends the AnimationID read in Start as
 * "AttackID". Unlike the fire-breath and tail attacks, it leaves head IK untouched.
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
    public class DragonFireballAttack : DragonAttack
    {
        [RAINSerializableField]
        public Expression AnimationID = new Expression();

        private int m_animationID;

        public DragonFireballAttack()
        {
            
        }

        public override void Start(AI ai)
        {
            base.Start(ai);

            m_animationID = this.AnimationID.Evaluate<int>(ai.DeltaTime, ai.WorkingMemory);
        }

        protected override bool CanInitiateAttack(AI ai)
        {
            // A null opponent fails the node on its first tick.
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
    }
}
