/*
 * Releases the flanking slot this AI holds on the opponent's AttackHarness and sets the slot
 * variable to -1, the same value OccupyFlankingSlot writes when it cannot claim a slot.
 */
using UnityEngine;

using RAIN.Action;
using RAIN.Core;
using RAIN.Representation;
using RAIN.Serialization;

namespace Beldavik.AI.Action
{
	using AI = RAIN.Core.AI;

	[RAINAction]
	public class VacateFlankingSlot : RAINAction
	{
		[RAINSerializableField]
		public Expression Opponent = new Expression();
		
		[RAINSerializableField]
		public Expression FlankingSlot = new Expression();

		public override ActionResult Execute(AI ai)
		{
			// Get the opponent game object
			GameObject opponent = Opponent.Evaluate<GameObject>(ai.DeltaTime, ai.WorkingMemory);
			// A missing opponent or harness still returns SUCCESS, and in that case the slot
			// variable is left unchanged.
			if (opponent == null)
				return ActionResult.SUCCESS;
			
			// Get attack harness component
			AttackHarness attackHarness = opponent.GetComponent<AttackHarness>();
			if (attackHarness == null)
				return ActionResult.SUCCESS;
			
			// Vacate flanking slot
			attackHarness.VacateFlankingSlot(FlankingSlot.Evaluate<int>(ai.DeltaTime, ai.WorkingMemory));

			// Reset flanking slot number
			ai.WorkingMemory.SetItem<int>(FlankingSlot.VariableName, -1);
			return ActionResult.SUCCESS;
		}
	}
}
