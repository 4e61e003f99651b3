/*
 * Switches a parent CreatureHeadIK on while the state, or the sub-state machine when
 * m_onStateMachine is set, is active, and off when it is left. The component is looked up among
 * the animator's parents and cached once found. Exits act only through that cache, so nothing is
 * switched off if no entry found one.
 */
using UnityEngine;

public class ToggleCreatureHeadIKOnState : StateMachineBehaviour
{
    // Fields...
    [SerializeField]
    private bool m_onStateMachine;
    private CreatureHeadIK m_headIK;

    // Methods...
    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            if (m_headIK == null)
            {
                // Later entries search again only while no component has been found.
                m_headIK = animator.transform.GetComponentInParent<CreatureHeadIK>();
            }
            if (m_headIK != null)
            {
                m_headIK.IsActive = true;
            }
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine)
        {
            if (m_headIK == null)
            {
                m_headIK = animator.transform.GetComponentInParent<CreatureHeadIK>();
            }
            if (m_headIK != null)
            {
                m_headIK.IsActive = true;
            }
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine && m_headIK != null)
        {
            m_headIK.IsActive = false;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine && m_headIK != null)
        {
            m_headIK.IsActive = false;
        }
    }
}
