/*
 * Each animator move, applies the Animator's root-motion position delta in world space and its
 * rotation delta to this transform.
 */
using UnityEngine;

public class WaterPlatformClimbTest : MonoBehaviour
{
	public Animator animator;
	private Vector3 deltaPosition;
	
	private void OnAnimatorMove()
	{
		deltaPosition = animator.deltaPosition;

        transform.Translate(deltaPosition, Space.World);
		transform.rotation *= animator.deltaRotation;
	}
}
