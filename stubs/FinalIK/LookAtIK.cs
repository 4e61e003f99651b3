// Replacement for Final IK's LookAtIK (RootMotion.FinalIK), written from the game's calls: each
// LateUpdate its solver turns the body bone toward solver.target by bodyWeight about the vertical,
// then the head bone to face it by headWeight. The bones are set in the inspector, as the scene holds them.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	public class LookAtIK : MonoBehaviour
	{
		public IKSolverLookAt solver;

		void LateUpdate()
		{
			solver.Update();
		}
	}

	[Serializable]
	public class IKSolverLookAt
	{
		public Transform target;
		public Transform head;
		public Transform body;
		public float headWeight;
		public float bodyWeight;

		[NonSerialized] IKPose m_headPose;
		[NonSerialized] IKPose m_bodyPose;

		internal void Update()
		{
			if (m_headPose == null)
			{
				m_headPose = new IKPose();
				m_bodyPose = new IKPose();
			}
			if (body != null)
			{
				m_bodyPose.Turn(body, Vector3.forward, target != null ? target.position : body.position, target != null ? bodyWeight : 0f, true);
			}
			if (head != null)
			{
				m_headPose.Turn(head, Vector3.forward, target != null ? target.position : head.position, target != null ? headWeight : 0f);
			}
		}
	}
}
