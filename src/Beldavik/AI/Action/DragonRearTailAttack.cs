/*
 * Defines a dragon attack that may start only when the "opponent" in working memory is within a
 * configured distance band and passes the base class's facing test, and that always uses one
 * configured animation. Start evaluates the three expressions once and caches them. The two
 * overrides read only the cached values, so Start must run before they give meaningful results.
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
	public class DragonRearTailAttack : DragonAttack
	{
		[RAINSerializableField]
		public Expression AnimationID = new Expression();

		[RAINSerializableField]
		public Expression MinHitRange = new Expression();

		[RAINSerializableField]
		public Expression MaxHitRange = new Expression();
	
		/// <summary>
		/// Stays -1 until Start evaluates AnimationID.
		/// </summary>
		private int m_animationID = -1;
		private float m_minHitRange;
		private float m_maxHitRange;

		public override void Start(AI ai)
		{
			base.Start(ai);

			m_animationID = AnimationID.Evaluate<int>(ai.DeltaTime, ai.WorkingMemory);
			m_minHitRange = MinHitRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
			m_maxHitRange = MaxHitRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
		}

		protected override bool CanInitiateAttack(AI ai)
		{
			GameObject opponent = ai.WorkingMemory.GetItem<GameObject>("opponent");
			if (opponent == null)
				return false;

			float distanceToTarget = CalculateDistanceToTarget(ai.Body.transform.position, opponent.transform.position);
			bool isFacingTarget = IsFacingTarget(ai.Body.transform, opponent.transform, -1.0f, 0.0f);
		
			// Both ends of the range are inclusive: with min 2 and max 6, a distance of exactly 6
			// still qualifies.
			return (m_minHitRange <= distanceToTarget && distanceToTarget <= m_maxHitRange) && isFacingTarget;
		}

		protected override int GetAnimationID(AI ai)
		{
			return m_animationID;
		}
	}
}
