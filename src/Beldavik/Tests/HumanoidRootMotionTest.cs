/*
 * Applies the Animator's root motion to this transform by hand and drives right-hand IK from the
 * animator float RightHandIKWeight. Two IK paths read the same curve. Update passes it to an
 * optional FinalIK AimIK solver, and OnAnimatorIK applies it to Unity's built-in right-hand goal
 * when useIK is set and a target is assigned.
 */
using UnityEngine;
using RootMotion.FinalIK;

namespace Beldavik.Tests
{
    public class HumanoidRootMotionTest : MonoBehaviour
    {
        public Animator animator;
        public Transform rightHandTarget;
        public AimIK aimIK;
        
        public bool useIK;

        private void Update()
        {
            if(aimIK != null)
            {
                aimIK.solver.SetIKPositionWeight(animator.GetFloat("RightHandIKWeight"));
            }
        }

        /// <summary>
        /// Because this callback exists, Unity leaves root motion to this method, so the character
        /// moves only by these deltas.
        /// </summary>
        private void OnAnimatorMove()
        {
            transform.position += animator.deltaPosition;
            transform.rotation *= animator.deltaRotation;
        }

        private void OnAnimatorIK()
        {
            if(rightHandTarget != null && useIK)
            {
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand, animator.GetFloat("RightHandIKWeight"));
                animator.SetIKRotationWeight(AvatarIKGoal.RightHand, animator.GetFloat("RightHandIKWeight"));

                animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandTarget.position);
                animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandTarget.rotation);
            }
        }
    }
}
