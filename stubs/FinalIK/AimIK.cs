// Replacement for Final IK's AimIK (RootMotion.FinalIK), written from the game's calls: each
// LateUpdate, after the game's Update, its solver turns solver.transform so that its local axis points
// at solver.target, by IKPositionWeight. The game swaps the aim transform and axis per weapon and
// eases the weight.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	public class AimIK : MonoBehaviour
	{
		public IKSolverAim solver;

		void LateUpdate()
		{
			solver.Update();
		}
	}

	[Serializable]
	public class IKSolverAim
	{
		public Transform target;
		public Transform transform;					// the transform aimed at the target
		public Vector3 axis = Vector3.forward;		// its local axis that is aimed
		public float IKPositionWeight = 1f;

		[NonSerialized] IKPose m_pose;

		public void SetIKPositionWeight(float weight)
		{
			IKPositionWeight = Mathf.Clamp01(weight);
		}

		internal void Update()
		{
			if (transform == null) return;
			if (m_pose == null) m_pose = new IKPose();
			m_pose.Turn(transform, axis, target != null ? target.position : transform.position, target != null ? IKPositionWeight : 0f);
		}
	}
}
