using UnityEngine;

using RAIN.Action;
using RAIN.Core;
using RAIN.Representation;
using RAIN.Serialization;

using RAIN.Perception.Sensors;

namespace Beldavik.AI.Action
{
	using AI = RAIN.Core.AI;

	/// <summary>
	/// Releases the slot the agent already holds, then claims a flanking slot on the opponent's
	/// AttackHarness.
	/// </summary>
	[RAINAction]
	public class OccupyFlankingSlot : RAINAction
	{
		[RAINSerializableField]
		public Expression Opponent = new Expression();
		
		[RAINSerializableField]
		public Expression FlankingSlot = new Expression();
		
		[RAINSerializableField]
		public Expression RequireLineOfSight = new Expression();

		public override ActionResult Execute(AI ai)
		{
			// Get the game object
			GameObject opponent = Opponent.Evaluate<GameObject>(ai.DeltaTime, ai.WorkingMemory);
			if (opponent == null)
				return ActionResult.FAILURE;
			
			// Get the attack harness component
			AttackHarness attackHarness = opponent.GetComponent<AttackHarness>();
			if (attackHarness == null)
				return ActionResult.FAILURE;
			
			// Vacate current flanking slot
			int flankingSlot = ai.WorkingMemory.GetItem<int>(FlankingSlot.VariableName);
			// The old slot is released first so it is free again even if taking a new one fails.
			attackHarness.VacateFlankingSlot(flankingSlot);

			// Check line of sight
			bool requireLineOfSight = RequireLineOfSight.Evaluate<bool>(ai.DeltaTime, ai.WorkingMemory);
			bool occupyResult = false;
			// A mask of 0 is passed when the agent has no sensor named "VisualSensor".
			int lineOfSightMask = 0;

			VisualSensor visualSensor = ai.Senses.GetSensor("VisualSensor") as VisualSensor;
			if (visualSensor != null)
				lineOfSightMask = (int) visualSensor.LineOfSightMask;
			
			// Occupy new flanking slot
			occupyResult = attackHarness.OccupyClockwiseFlankingSlot(ai, ref flankingSlot, requireLineOfSight, lineOfSightMask);
			if (occupyResult) {
				// Set the flanking slot number to the occupied slot
				ai.WorkingMemory.SetItem<int>(FlankingSlot.VariableName, flankingSlot);
				
				// Set the flanking position to the occupied position
				ai.WorkingMemory.SetItem<Vector3>("flankingSlotPosition", attackHarness.GetFlankingSlotPosition(flankingSlot));
				return ActionResult.SUCCESS;
			}

			// Reset flanking slot number if we weren't able to occupy a slot
			ai.WorkingMemory.SetItem<int>(FlankingSlot.VariableName, -1);
			return ActionResult.FAILURE;
		}
	}
}
