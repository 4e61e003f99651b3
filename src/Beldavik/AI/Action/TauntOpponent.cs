/*
 * Plays a taunt the same way the sword attack plays its attack, using the "Taunt" trigger and the
 * "IsTaunting" flag. It stays RUNNING during the transition window and while the flag is true,
 * facing the target variable meanwhile, then returns SUCCESS.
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
	public class TauntOpponent : RAINAction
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

			// Only GetComponentInChildren is used, which in Unity checks the body itself before
			// its children. The result is cached and reused across activations.
			if (m_animator == null)
				m_animator = ai.Body.GetComponentInChildren<Animator>();

			if (m_animator != null)
				m_animator.SetTrigger("Taunt");
		
			m_startTime = TimeManager.time;
			m_transitionLength = TransitionLength.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
		}
	
		public override ActionResult Execute(AI ai)
		{
			// Without an Animator the trigger was never fired, so the action fails.
			if (m_animator == null)
				return ActionResult.FAILURE;

			if (TimeManager.time < m_startTime + m_transitionLength)
				return ActionResult.RUNNING;

			if (m_animator.GetBool("IsTaunting")) {
				
				// Face target until taunt has completed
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
