/*
 * Triggers a dodge on the body's Animator and waits for it to finish. Start writes a "DodgeAngle"
 * float and fires the "Dodge" trigger. The angle comes from the Direction expression, or from
 * where the opponent stands when RelativeToOpponent is true and an opponent is set. Execute then
 * reports running until the transition window has passed and the Animator's "IsDodging" flag is
 * false, and then succeeds.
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
    public class Dodge : RAINAction
    {
        /// <summary>
        /// These are angles in degrees written to DodgeAngle. SIDE takes the sign of the opponent's
        /// local x when it is used.
        /// </summary>
        const float FORWARD = 0.0f;
        const float BACKWARD = 180.0f;
        const float SIDE = 90.0f;

        [RAINSerializableField]
        public Expression Direction = new Expression();
        [RAINSerializableField]
        public Expression TransitionLength = new Expression();
        [RAINSerializableField]
        public Expression RelativeToOpponent = new Expression();
        [RAINSerializableField]
        public Expression Opponent = new Expression();

        private Animator m_animator;
        private float m_startTime;
        private float m_transitionLength;

        public Dodge()
        {
        }

        public override void Start(AI ai)
        {
            base.Start(ai);

            // All three expressions are evaluated before the Animator lookup, so they are read
            // even when no Animator is found.
            float fAngle = this.Direction.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
            bool bRelativeToOpponent = this.RelativeToOpponent.Evaluate<bool>(ai.DeltaTime, ai.WorkingMemory);
            GameObject opponent = this.Opponent.Evaluate<GameObject>(ai.DeltaTime, ai.WorkingMemory);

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
                if (bRelativeToOpponent && opponent != null)
                {
                    Transform tSelf = ai.Body.transform;
                    Transform tOther = opponent.transform;
                    m_animator.SetFloat("DodgeAngle", this.GetDodgeAngleRelativeToOpponent(tSelf, tOther));
                    m_animator.SetTrigger("Dodge");
                }
                else
                {
                    m_animator.SetFloat("DodgeAngle", fAngle);
                    m_animator.SetTrigger("Dodge");
                }

            }

            m_startTime = TimeManager.time;
            m_transitionLength = this.TransitionLength.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
        }

        /// <summary>
        /// Flattens the opponent onto the body's height, then picks a case by the cosine between
        /// the direction to the opponent and the body's forward.
        /// </summary>
        private float GetDodgeAngleRelativeToOpponent(Transform self, Transform other)
        {
            Vector3 otherPos = other.position;
            otherPos.y = self.position.y;

            Vector3 dir = (otherPos - self.position);
            float dotDirForward = Vector3.Dot(dir.normalized, self.forward);

            // A cosine of 0.5 is 60 degrees, so an opponent within 60 degrees of straight ahead
            // gives 180.
            if (dotDirForward >= 0.5f)
            {
                return BACKWARD;
            }
            else if (dotDirForward >= -0.5f)
            {
                Vector3 otherPosLocal = self.InverseTransformPoint(otherPos);
                return Mathf.Sign(otherPosLocal.x) * SIDE;
            }

            // An opponent more than 120 degrees off forward gives 0.
            return FORWARD;
        }

        public override ActionResult Execute(AI ai)
        {
            if (m_animator == null)
            {
                return ActionResult.FAILURE;
            }

            if (TimeManager.time < m_startTime + m_transitionLength)
            {
                return ActionResult.RUNNING;
            }

            if (m_animator.GetBool("IsDodging"))
            {
                return ActionResult.RUNNING;
            }

            return ActionResult.SUCCESS;
        }
    }
}
