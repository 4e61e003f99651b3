/*
 * Base class for dragon attacks, run as a two-phase node. Start caches the Animator and clears the
 * started flag. On the first Execute, CanInitiateAttack decides whether to attack. If it agrees,
 * the node sets "AttackID" from GetAnimationID, fires "Attack", records the start time and calls
 * OnAttackBegin. Later ticks call OnAttackUpdate while the window lasts or "IsAttacking" is true,
 * then call OnAttackEnd once and succeed. A refusal on the first tick fails the node without
 * touching the Animator.
 */
using UnityEngine;
using RAIN.Action;
using RAIN.Core;
using RAIN.Serialization;
using RAIN.Representation;

namespace Beldavik.AI.Action
{
    using AI = RAIN.Core.AI;

    public abstract class DragonAttack : RAINAction
    {
        [RAINSerializableField]
        public Expression TransitionLength = new Expression();

        private Animator m_animator;
        private float m_startTime;
        private float m_transitionLength;
        /// <summary>
        /// Reset in Start, so each run checks CanInitiateAttack again before triggering.
        /// </summary>
        private bool m_hasStarted;

        protected DragonAttack()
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

            m_hasStarted = false;
            m_transitionLength = this.TransitionLength.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
        }

        public override ActionResult Execute(AI ai)
        {
            if (m_animator == null)
            {
                return ActionResult.FAILURE;
            }

            if (m_hasStarted)
            {
                // Either condition keeps the node running. During the window the flag is not yet
                // trusted; after the window, the node waits for IsAttacking to drop.
                if (TimeManager.time < m_startTime + m_transitionLength || m_animator.GetBool("IsAttacking"))
                {
                    this.OnAttackUpdate(ai);
                    return ActionResult.RUNNING;
                }
                else
                {
                    this.OnAttackEnd(ai);
                    return ActionResult.SUCCESS;
                }
            }
            else if (CanInitiateAttack(ai))
            {
                m_animator.SetInteger("AttackID", this.GetAnimationID(ai));
                m_animator.SetTrigger("Attack");

                m_hasStarted = true;
                m_startTime = TimeManager.time;
                this.OnAttackBegin(ai);

                return ActionResult.RUNNING;
            }
            else
            {
                return ActionResult.FAILURE;
            }
        }

        protected virtual void OnAttackBegin(AI ai)
        {
            
        }

        protected virtual void OnAttackUpdate(AI ai)
        {

        }

        protected virtual void OnAttackEnd(AI ai)
        {
            
        }

        /// <summary>
        /// Measures distance on the XZ plane only. The target's height is set to self's, so (0,0,0)
        /// to (3,5,4) gives 5.
        /// </summary>
        protected float CalculateDistanceToTarget(Vector3 self, Vector3 target)
        {
            target.y = self.y;
            return Vector3.Distance(self, target);
        }

        /// <summary>
        /// The tolerances bound the cosine between self.forward and the full 3D direction to the
        /// target, height included. A cosine of 1 is straight ahead, so a range of 0.6 to 1 accepts
        /// about 53 degrees either side.
        /// </summary>
        protected bool IsFacingTarget(Transform self, Transform target, float minTolerance, float maxTolerance)
        {
            Vector3 dir = target.position - self.position;
            float cosine = Vector3.Dot(dir.normalized, self.forward);
            return (minTolerance <= cosine) && (cosine <= maxTolerance);
        }

        protected abstract bool CanInitiateAttack(AI ai);
        protected abstract int GetAnimationID(AI ai);
    }
}
