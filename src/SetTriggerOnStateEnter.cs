/*
 * Sets the named Animator trigger on entry to the sub-state machine when m_onStateMachine is set,
 * or on entry to the state itself otherwise. The flag makes the two callbacks exclusive.
 */
using UnityEngine;

public class SetTriggerOnStateEnter : StateMachineBehaviour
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
            animator.SetTrigger(m_parameterName);
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine)
        {
            animator.SetTrigger(m_parameterName);
        }
    }
}
