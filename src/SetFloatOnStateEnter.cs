/*
 * Sets the named Animator float to m_value on entry: to the sub-state machine when
 * m_onStateMachine is set, or to the state itself otherwise. The flag makes the two callbacks
 * exclusive.
 */
using UnityEngine;

public class SetFloatOnStateEnter : StateMachineBehaviour
{
    // Fields...
    [SerializeField]
    private string m_parameterName;
    [SerializeField]
    private float m_value;
    [SerializeField]
    private bool m_onStateMachine;

    // Methods...
    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            animator.SetFloat(m_parameterName, m_value);
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine)
        {
            animator.SetFloat(m_parameterName, m_value);
        }
    }
}
