// Part of the replacement for Final IK (RootMotion.FinalIK), written from the game's calls: the turn
// a solver lays over a bone. Each frame's turn starts from the bone's own pose (what the animation
// or the game last set), not from the last turn, so a weight below 1 holds still instead of adding up.
using UnityEngine;

namespace RootMotion.FinalIK
{
	internal class IKPose
	{
		Transform m_bone;
		Quaternion m_pose;
		Quaternion m_turned;

		/// <summary>Turns the bone so that its local axis points at the target position, by the weight (0 leaves the
		/// pose); upright, it turns about the vertical only.</summary>
		internal void Turn(Transform bone, Vector3 localAxis, Vector3 targetPosition, float weight, bool upright = false)
		{
			// a new bone, or one moved since the last turn, gives the pose to start from
			if (bone != m_bone || bone.localRotation != m_turned)
			{
				m_bone = bone;
				m_pose = bone.localRotation;
			}
			bone.localRotation = m_pose;

			Vector3 from = bone.rotation * localAxis;
			Vector3 direction = targetPosition - bone.position;
			if (upright)
			{
				from.y = 0f;
				direction.y = 0f;
			}
			if (weight > 0f && direction.sqrMagnitude > 0f && from.sqrMagnitude > 0f)
			{
				Quaternion aimed = Quaternion.FromToRotation(from, direction) * bone.rotation;
				bone.rotation = Quaternion.Slerp(bone.rotation, aimed, Mathf.Clamp01(weight));
			}
			m_turned = bone.localRotation;
		}
	}
}
