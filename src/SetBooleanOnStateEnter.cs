/*
 * Sets the named Animator bool to m_value on entry: to the sub-state machine when m_onStateMachine
 * is set, or to the state itself otherwise. The flag makes the two callbacks exclusive.
 */
using UnityEngine;

public class SetBooleanOnStateEnter : StateMachineBehaviour
{
    // Fields...
    [SerializeField]
    private string m_parameterName;
    [SerializeField]
    private bool m_value;
    [SerializeField]
    private bool m_onStateMachine;

    // Methods...
    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            animator.SetBool(m_parameterName, m_value);
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine)
        {
            animator.SetBool(m_parameterName, m_value);
        }
    }
}
