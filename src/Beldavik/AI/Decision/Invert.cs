/*
 * Runs the first child and reports the opposite of its result, passing RUNNING through unchanged.
 * With no children it succeeds.
 */
using RAIN.Action;
using RAIN.Core;
using RAIN.Serialization;
using RAIN.Representation;

namespace Beldavik.AI.Decision
{
	using AI = RAIN.Core.AI;

	[RAINDecision]
	public class Invert : RAINDecision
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
				return RAINAction.ActionResult.SUCCESS;
			}
		
			// Always index 0, since Start sets m_lastRunning to 0 and nothing here changes it.
			RAINAction.ActionResult result = _children[m_lastRunning].Run(ai);
		
			if (result == RAINAction.ActionResult.RUNNING) {
				return RAINAction.ActionResult.RUNNING;
			}
		
			if (result == RAINAction.ActionResult.FAILURE) {
				return RAINAction.ActionResult.SUCCESS;
			}
			
			return RAINAction.ActionResult.FAILURE;
		}

		public override void Stop(AI ai)
		{
			base.Stop(ai);
		}
	}
}
