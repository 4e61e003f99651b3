/*
 * Calls methods by name on the animator's GameObject as states or sub-state machines are entered
 * and exited. m_onStateMachine chooses which pair of callbacks acts. A message whose name is null
 * or empty is skipped, so the enter and exit messages are independent.
 */
using UnityEngine;

public class SendMessageOnState : StateMachineBehaviour
{
    // Fields...
    [SerializeField]
    private SendMessageOptions m_sendOptions;
    [SerializeField]
    private string m_onEnterMessage;
    [SerializeField]
    private string m_onExitMessage;
    [SerializeField]
    private bool m_onStateMachine;

    // Methods...
    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine && !string.IsNullOrEmpty(m_onEnterMessage))
        {
            // When m_sendOptions is RequireReceiver, Unity logs an error if no component on the
            // object has the method.
            animator.SendMessage(m_onEnterMessage, m_sendOptions);
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine && !string.IsNullOrEmpty(m_onEnterMessage))
        {
            animator.SendMessage(m_onEnterMessage, m_sendOptions);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine && !string.IsNullOrEmpty(m_onExitMessage))
        {
            animator.SendMessage(m_onExitMessage, m_sendOptions);
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine && !string.IsNullOrEmpty(m_onExitMessage))
        {
            animator.SendMessage(m_onExitMessage, m_sendOptions);
        }
    }
}
