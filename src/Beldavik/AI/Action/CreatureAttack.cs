/*
 * Plays an attack on the body's Animator. Start finds the Animator, fires the "Attack" trigger
 * once, records the start time and reads the transition length. Execute keeps the node running
 * until the transition window has passed and the Animator's "IsAttacking" flag is false, then
 * succeeds. With no Animator the node fails.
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
    public class CreatureAttack : RAINAction
    {
        [RAINSerializableField]
        public Expression FaceTarget = new Expression();
        [RAINSerializableField]
        public Expression TransitionLength = new Expression();

        private Animator m_animator;
        private float m_startTime;
        private float m_transitionLength;

        public CreatureAttack()
        {
        }

        public override void Start(AI ai)
        {
            base.Start(ai);

            if (m_animator == null)
            {
                m_animator = ai.Body.GetComponent<Animator>();
            }

            if (m_animator == null)
            {
                m_animator = ai.Body.GetComponentInChildren<Animator>();
            }

            if (m_animator != null)
            {
                m_animator.SetTrigger("Attack");
            }

            // The start time and window are taken on each Start, so every run waits afresh.
            m_startTime = TimeManager.time;
            m_transitionLength = this.TransitionLength.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
        }

        public override ActionResult Execute(AI ai)
        {
            if (m_animator == null)
            {
                return ActionResult.FAILURE;
            }
            else
            {
                // The window gives the Animator time to enter the attack state and raise
                // IsAttacking before that flag is trusted. With a start at time 10 and a length of
                // 0.2, the node runs until 10.2 whatever the flag says.
                if (TimeManager.time < m_startTime + m_transitionLength)
                {
                    return ActionResult.RUNNING;
                }
                else if (m_animator.GetBool("IsAttacking"))
                {
                    return ActionResult.RUNNING;
                }
                else
                {
                    return ActionResult.SUCCESS;
                }
            }
        }
    }
}
