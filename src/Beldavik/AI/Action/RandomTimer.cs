/*
 * Waits a random duration, picked between MinTime and MaxTime each time the action starts, and
 * reports RUNNING until that moment passes, then SUCCESS.
 */
using System;
using UnityEngine;

using RAIN.Action;
using RAIN.Core;
using RAIN.Representation;
using RAIN.Serialization;

namespace Beldavik.AI.Action
{
	using AI = RAIN.Core.AI;

	[RAINAction]
	public class RandomTimer : RAINAction
	{
		[RAINSerializableField(Visibility=FieldVisibility.Show)]
		public Expression MinTime = new Expression();

		[RAINSerializableField(Visibility=FieldVisibility.Show)]
		public Expression MaxTime = new Expression();
	
		private float m_endTime = 0.0f;
		
		public override void Start(AI ai)
		{
			float minTime = MinTime.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
			float maxTime = MaxTime.Evaluate<float>(ai.DeltaTime, ai.WorkingMemory);
			// The end time is fixed here and not re-rolled in Execute: at time 10 with min 1 and
			// max 3, the action finishes somewhere between 11 and 13.
			m_endTime = TimeManager.time + UnityEngine.Random.Range(minTime, maxTime);
		}
	
		public override RAINAction.ActionResult Execute(AI ai)
		{
			return (TimeManager.time < m_endTime ? RAINAction.ActionResult.RUNNING : RAINAction.ActionResult.SUCCESS);
		}
	}
}
