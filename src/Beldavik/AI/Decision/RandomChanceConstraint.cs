/*
 * Gates its first child behind a roll made once per activation in Start. When the check does not
 * pass, Execute reports FAILURE without running any child. When it passes, the child's result is
 * reported inverted, RUNNING is passed through, and having no children gives SUCCESS.
 */
using UnityEngine;
using RAIN.Action;
using RAIN.Core;
using RAIN.Serialization;
using RAIN.Representation;

namespace Beldavik.AI.Decision
{
	using AI = RAIN.Core.AI;

	[RAINDecision]
	public class RandomChanceConstraint : RAINDecision
	{
		[RAINSerializableField]
		public Expression Chance = new Expression();

		private int m_chance = 0;
		private int m_lastRunning = 0;
		private bool m_passedCheck = false;

		public override void Start(AI ai)
		{
			base.Start(ai);

			// Chance is clamped to 0..100 before the roll, so a value of 150 acts as 100 and -5
			// acts as 0.
			m_chance = Mathf.Clamp(Chance.Evaluate<int>(ai.DeltaTime, ai.WorkingMemory), 0, 100);
			m_lastRunning = 0;
			m_passedCheck = m_chance < Random.Range(0, 100);
		}
	
		public override RAINAction.ActionResult Execute(AI ai)
		{
			// Requires a passing die roll before running the child branches
			if (!m_passedCheck)
				return RAINAction.ActionResult.FAILURE;
		
			if (_children.Count == 0) {
				return RAINAction.ActionResult.SUCCESS;
			}
		
			RAINAction.ActionResult result = _children[m_lastRunning].Run(ai);
		
			if (result == RAINAction.ActionResult.RUNNING) {
				return RAINAction.ActionResult.RUNNING;
			}
		
			if (result == RAINAction.ActionResult.FAILURE) {
				return RAINAction.ActionResult.SUCCESS;
			}
			return RAINAction.ActionResult.FAILURE;
		}
	}
}
