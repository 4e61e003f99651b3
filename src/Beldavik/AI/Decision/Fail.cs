/*
 * Runs its children in order within one activation, resuming at the child that last returned
 * RUNNING. It reports FAILURE once every child has finished, regardless of their results, and also
 * fails when there are no children.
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
	public class Fail : RAINDecision
	{
		private int m_lastRunning = 0;

		public override void Start(AI ai)
		{
			base.Start(ai);
			m_lastRunning = 0;
		}
	
		public override RAINAction.ActionResult Execute(AI ai)
		{
			if (_children.Count == 0) {
				return RAINAction.ActionResult.FAILURE;
			}
		
			RAINAction.ActionResult result = RAINAction.ActionResult.FAILURE;
			// With three children, if the second returns RUNNING, this returns RUNNING and the
			// next tick starts again at the second child, because only Start resets the index.
			while(m_lastRunning < _children.Count) {
				result = _children[m_lastRunning].Run(ai);
				if (result == RAINAction.ActionResult.RUNNING) {
					break;
				}
				m_lastRunning++;
			}

			return (result == RAINAction.ActionResult.RUNNING ? RAINAction.ActionResult.RUNNING : RAINAction.ActionResult.FAILURE);
		}

		public override void Stop(AI ai)
		{
			base.Stop(ai);
		}
	}
}
