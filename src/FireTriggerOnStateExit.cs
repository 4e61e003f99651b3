/*
 * Sets the named Animator trigger each time the attached state is exited.
 */
using UnityEngine;

public class FireTriggerOnStateExit : StateMachineBehaviour
{
	// Fields...
	[SerializeField]
	private string m_parameterName;

	// Methods...
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetTrigger(m_parameterName);
	}
}
