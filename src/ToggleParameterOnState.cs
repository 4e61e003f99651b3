/*
 * Holds the named Animator bool true while a state or sub-state machine is active, and false once
 * it is left.
 */
using UnityEngine;

public class ToggleParameterOnState : StateMachineBehaviour
{
    // Fields...
    [SerializeField]
    private string m_parameterName;
    [SerializeField]
    private bool m_onStateMachine;
    private bool m_wasInitialized;

    // Methods...
    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            animator.SetBool(m_parameterName, true);
            m_wasInitialized = true;
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // In state-machine mode, this sets the bool on a state entry only when no machine entry
        // has done so since the last machine exit. m_wasInitialized then makes later state entries
        // skip it.
        if (!m_onStateMachine || (m_onStateMachine && !m_wasInitialized))
        {
            animator.SetBool(m_parameterName, true);
            m_wasInitialized = true;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine)
        {
            animator.SetBool(m_parameterName, false);
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            animator.SetBool(m_parameterName, false);
        }

        // Cleared on every machine exit, in either mode, so the next entry sets the bool again.
        m_wasInitialized = false;
    }
}
