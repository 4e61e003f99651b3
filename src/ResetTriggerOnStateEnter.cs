/*
 * Clears the named Animator trigger so that a pending trigger is not consumed later. It acts on
 * entering the sub-state machine when m_onStateMachine is set, and on entering the state
 * otherwise.
 */
using UnityEngine;

public class ResetTriggerOnStateEnter : StateMachineBehaviour
{
	// Fields...
	[SerializeField]
	private string m_parameterName;
	[SerializeField]
	private bool m_onStateMachine;

	// Methods...
	public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
		if (m_onStateMachine)
		{
			animator.ResetTrigger(m_parameterName);
		}
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (!m_onStateMachine)
		{
			animator.ResetTrigger(m_parameterName);
		}
	}
}
