/*
 * Records in working memory where the body started, as a position and Euler angles, once at
 * initialisation, and marks the creature as being at that start position; no code here updates
 * these values later.
 */
using UnityEngine;
using RAIN.Core;
using RAIN.Action;
using RAIN.Navigation;
using RAIN.Entities;
using RAIN.Motion;
using RAIN.Minds;
using RAIN.Animation;
using RAIN.BehaviorTrees;
using RAIN.Perception;
using RAIN.Representation;
using RAIN.Memory;
using RAIN.Serialization;
using RAIN.Navigation.Targets;

[RAINSerializableClass, RAINElement("CreatureSharedMovementModule")]
public class CreatureSharedMovementModule : CustomAIElement
{
	public CreatureSharedMovementModule()
	{
	}

	public override void AIInit()
	{
		base.AIInit();
		AI.WorkingMemory.SetItem<Vector3>("startPosition", AI.Body.transform.position);
		AI.WorkingMemory.SetItem<Vector3>("startRotation", AI.Body.transform.eulerAngles);
		AI.WorkingMemory.SetItem<bool>("isAtStartPosition", true);
	}
}
