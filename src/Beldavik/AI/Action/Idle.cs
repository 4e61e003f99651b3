/*
 * Completes immediately with SUCCESS and does nothing else, so it can serve as a placeholder leaf
 * in a behavior tree.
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
	public class Idle : RAINAction
	{
		public override ActionResult Execute(AI ai)
		{
			return ActionResult.SUCCESS;
		}
	}
}
