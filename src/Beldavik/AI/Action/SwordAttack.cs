/*
 * Fires the "Attack" animator trigger in Start, then keeps the action RUNNING while the animator's
 * "IsAttacking" flag is true. On each of those ticks it turns the body toward a target from
 * working memory, and it returns SUCCESS once the flag clears.
 */
using UnityEngine;

using RAIN.Action;
using RAIN.Core;
using RAIN.Motion;
using RAIN.Representation;
using RAIN.Serialization;

namespace Beldavik.AI.Action
{
	using AI = RAIN.Core.AI;

	[RAINAction]
	public class SwordAttack : RAINAction
	{
		[RAINSerializableField]
		public Expression FaceTarget = new Expression();
	
		[RAINSerializableField]
		public Expression TransitionLength = new Expression();
	
		private Animator m_animator = null;
		private float m_startTime = 0.0f;
		private float m_transitionLength = 1.0f;

		public override void Start(AI ai)
		{
			base.Start(ai);

			// The Animator is looked up only while the cached field is null, so it is found once
			// and reused on later activations. The body itself is searched before its children.
			if (m_animator == null)
				m_animator = ai.Body.GetComponent<Animator>();

			if (m_animator == null)
				m_animator = ai.Body.GetComponentInChildren<Animator>();

			if (m_animator != null)
				m_animator.SetTrigger("Attack");
		
			m_startTime = TimeManager.time;
			m_transitionLength = TransitionLength.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
		}
	
		public override ActionResult Execute(AI ai)
		{
			if (m_animator == null)
				return ActionResult.FAILURE;

			// IsAttacking is not read until the start time plus TransitionLength, so a flag the
			// animator has not yet raised after the trigger cannot end the action early. With a
			// start of 5.0 and a length of 0.25, the check begins at 5.25.
			if (TimeManager.time < m_startTime + m_transitionLength)
				return ActionResult.RUNNING;

			if (m_animator.GetBool("IsAttacking")) {

				// Face target until attack has completed
				MoveLookTarget target = MoveLookTarget.GetTargetFromVariable(ai.WorkingMemory, FaceTarget.VariableName);
				if (target != null && target.IsValid) {
					ai.Motor.FaceTarget = target;
					ai.Motor.Face();
				}
							
				return ActionResult.RUNNING;
			}
			else {
				return ActionResult.SUCCESS;
			}
		}
	}
}
