/*
 * Compares a supplied distance with a hit range and reports in range as SUCCESS. Out of range, it
 * either fails at once or stays RUNNING so the tree re-checks on later ticks, as chosen by
 * ReturnImmediately.
 */
using RAIN.Action;
using RAIN.Core;
using RAIN.Representation;
using RAIN.Serialization;

namespace Beldavik.AI.Action
{
	using AI = RAIN.Core.AI;

	[RAINAction]
	public class HitRangeCheck : RAINAction
	{
		[RAINSerializableField]
		public Expression DistanceToTarget = new Expression();

		[RAINSerializableField]
		public Expression HitRange = new Expression();
		
		[RAINSerializableField]
		public Expression ReturnImmediately = new Expression();

		public override ActionResult Execute(AI ai)
		{
			// Any unset expression fails the node before anything is evaluated.
			if (!DistanceToTarget.IsValid || !HitRange.IsValid || !ReturnImmediately.IsValid)
				return ActionResult.FAILURE;
			
			float distanceToTarget = DistanceToTarget.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
			float hitRange = HitRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
			bool returnImmediately = ReturnImmediately.Evaluate<bool>(ai.DeltaTime, ai.WorkingMemory);

			if (returnImmediately) {
				// Equality counts as in range: a distance of 3 with a range of 3 succeeds, and 3.5
				// does not.
				if (distanceToTarget > hitRange)
					return ActionResult.FAILURE;
			}
			else {
				if (distanceToTarget > hitRange)
					return ActionResult.RUNNING;
			}

			return ActionResult.SUCCESS;
		}
	}
}
