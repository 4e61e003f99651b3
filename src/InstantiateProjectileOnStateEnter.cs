/*
 * On entering the attached state, asks the player singleton to spawn a projectile, whichever
 * animator entered the state.
 */
using UnityEngine;

public class InstantiateProjectileOnStateEnter : StateMachineBehaviour
{
	// Methods...
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
	    PlayerController player = PlayerController.GetInstance();
	    player.OnInstantiateProjectile();
	}
}
