/*
 * Sets up a block on the body's Animator. It writes the integer from the BlockID expression to the
 * Animator's "BlockID" parameter and fires the "Block" trigger. The node then succeeds at once,
 * without waiting for the animation to play.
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
    public class BlockAttack : RAINAction
    {
        [RAINSerializableField]
        public Expression BlockID = new Expression();

        private Animator m_animator;

        public BlockAttack()
        {
        }

        public override void Start(AI ai)
        {
            base.Start(ai);

            // The lookup runs only while the cached reference is null, so an Animator found once
            // is reused on later runs. A component on the body itself wins over one on a child.
            if (m_animator == null)
            {
                m_animator = ai.Body.GetComponent<Animator>();
            }

            if (m_animator == null)
            {
                m_animator = ai.Body.GetComponentInChildren<Animator>();
            }
        }

        public override ActionResult Execute(AI ai)
        {
            // With no Animator on the body or its children, the node fails on every tick.
            if (m_animator == null)
            {
                return ActionResult.FAILURE;
            }
            else
            {
                m_animator.SetInteger("BlockID", this.BlockID.Evaluate<int>(ai.DeltaTime, ai.WorkingMemory));
                m_animator.SetTrigger("Block");
                return ActionResult.SUCCESS;
            }
        }
    }
}
