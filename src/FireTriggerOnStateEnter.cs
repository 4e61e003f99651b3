/*
 * Sets the named Animator trigger each time the attached state is entered.
 */
using UnityEngine;

public class FireTriggerOnStateEnter : StateMachineBehaviour
{
	// Fields...
	[SerializeField]
	private string m_triggerName;

	// Methods...
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetTrigger(m_triggerName);
	}
}
