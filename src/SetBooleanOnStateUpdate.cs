/*
 * Sets the named Animator bool while a state updates, either every frame or once per entry when
 * the state's normalized time reaches m_normalizedTime.
 */
using UnityEngine;

public class SetBooleanOnStateUpdate : StateMachineBehaviour
{
    // Fields...
    [SerializeField]
    private string m_parameterName;
    [SerializeField]
    private float m_normalizedTime;
    [SerializeField]
    private bool m_value;
    [SerializeField]
    private bool m_setValueEveryFrame;
    private bool m_wasExecuted;

    // Methods...
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_wasExecuted = false;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_setValueEveryFrame)
        {
            animator.SetBool(m_parameterName, m_value);
        }
        else if (stateInfo.normalizedTime >= m_normalizedTime && !m_wasExecuted)
        {
            // The integer part of normalizedTime counts loops, so a threshold of 1.5 fires halfway
            // through the second loop. m_wasExecuted, reset on entry, stops later frames from
            // repeating it.
            animator.SetBool(m_parameterName, m_value);
            m_wasExecuted = true;
        }
    }
}
