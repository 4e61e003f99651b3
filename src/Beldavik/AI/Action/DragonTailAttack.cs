/*
 * Defines a dragon tail attack with separate animations for opponents on the body's right and
 * left. It is gated by the same inclusive distance band and base facing test as the rear tail
 * attack, but with different facing arguments. Start caches all four expression values.
 * CanInitiateAttack and GetAnimationID then read the cached fields and the "opponent" entry in
 * working memory.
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
	public class DragonTailAttack : DragonAttack
	{
		[RAINSerializableField]
		public Expression RightSideAnimationID = new Expression();
		
		[RAINSerializableField]
		public Expression LeftSideAnimationID = new Expression();

		[RAINSerializableField]
		public Expression MinHitRange = new Expression();

		[RAINSerializableField]
		public Expression MaxHitRange = new Expression();
	
		private int m_rightSideAnimationID = -1;
		private int m_leftSideAnimationID = -1;
		private float m_minHitRange;
		private float m_maxHitRange;

		public override void Start(AI ai)
		{
			base.Start(ai);
			
			m_rightSideAnimationID = RightSideAnimationID.Evaluate<int>(ai.DeltaTime, ai.WorkingMemory);
			m_leftSideAnimationID = LeftSideAnimationID.Evaluate<int>(ai.DeltaTime, ai.WorkingMemory);
			m_minHitRange = MinHitRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
			m_maxHitRange = MaxHitRange.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
		}

		protected override bool CanInitiateAttack(AI ai)
		{
			GameObject opponent = ai.WorkingMemory.GetItem<GameObject>("opponent");
			if (opponent == null)
				return false;

			float distanceToTarget = CalculateDistanceToTarget(ai.Body.transform.position, opponent.transform.position);
			bool isFacingTarget = IsFacingTarget(ai.Body.transform, opponent.transform, -0.7f, 0.7f);
		
			return (m_minHitRange <= distanceToTarget && distanceToTarget <= m_maxHitRange) && isFacingTarget;
		}

		protected override int GetAnimationID(AI ai)
		{
			GameObject opponent = ai.WorkingMemory.GetItem<GameObject>("opponent");
			if (opponent != null) {
				// InverseTransformPoint puts the opponent in the body's local space, where
				// positive x is the body's right. An opponent at local (-2, 0, 3) gives the left
				// animation, and an x of exactly 0 counts as right.
				if (ai.Body.transform.InverseTransformPoint(opponent.transform.position).x >= 0.0f)
					return m_rightSideAnimationID;
				else
					return m_leftSideAnimationID;
			}
			else {
				// With no opponent in working memory, the right-side animation is the default.
				return m_rightSideAnimationID;
			}
		}
	}
}
