/*
 * Runs its children in order, resuming at the child that last returned RUNNING. It reports SUCCESS
 * once all have finished, whatever their own results, so a failing child never fails this branch.
 */
using System;

using RAIN.Action;
using RAIN.Core;
using RAIN.Serialization;
using RAIN.Representation;

namespace Beldavik.AI.Decision
{
	using AI = RAIN.Core.AI;

	[RAINDecision]
	public class Succeed : RAINDecision
	{
		private int m_lastRunning = 0;

		public override void Start(AI ai)
		{
			base.Start(ai);
			// Resetting the index here makes every new activation start from the first child
			// again, not from where a previous run stopped.
			m_lastRunning = 0;
		}
	
		public override RAINAction.ActionResult Execute(AI ai)
		{
			if (_children.Count == 0) {
				return RAINAction.ActionResult.SUCCESS;
			}
		
			RAINAction.ActionResult result = RAINAction.ActionResult.SUCCESS;
			while(m_lastRunning < _children.Count) {
				result = _children[m_lastRunning].Run(ai);
				if (result == RAINAction.ActionResult.RUNNING) {
					break;
				}
				m_lastRunning++;
			}

			// must return success to block further execution branches
			return (result == RAINAction.ActionResult.RUNNING ? RAINAction.ActionResult.RUNNING : RAINAction.ActionResult.SUCCESS);
		}

		public override void Stop(AI ai)
		{
			base.Stop(ai);
		}
	}
}
