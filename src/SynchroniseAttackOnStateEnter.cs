/*
 * Sends OnAttackStart with m_attackClipID to the animator's GameObject, on entering the state or,
 * when m_onStateMachine is set, the sub-state machine.
 */
using UnityEngine;

public class SynchroniseAttackOnStateEnter : StateMachineBehaviour
{
	// Fields...
	[SerializeField]
	private string m_attackClipID;
	[SerializeField]
	private bool m_onStateMachine;

	// Methods...
	public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
		if (m_onStateMachine)
		{
			// RequireReceiver makes Unity log an error if nothing there handles OnAttackStart.
			animator.SendMessage("OnAttackStart", m_attackClipID, SendMessageOptions.RequireReceiver);
		}
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (!m_onStateMachine)
		{
		    animator.SendMessage("OnAttackStart", m_attackClipID, SendMessageOptions.RequireReceiver);
		}
	}
}
