/*
 * Turns off root motion on the current player class's controller while a state or sub-state
 * machine is active, and turns it back on when it is left, using the PlayerController singleton.
 */
using UnityEngine;

public class ToggleRootMotionOnState : StateMachineBehaviour
{
    // Fields...
    [SerializeField]
    private bool m_onStateMachine;
    private bool m_wasInitialized;

    // Methods...
    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            PlayerController player = PlayerController.GetInstance();
            player.CurrentClass.controller.ApplyRootMotion = false;
            m_wasInitialized = true;
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // In state-machine mode, a state entry turns root motion off only when no machine entry
        // has done so since the last machine exit; later state entries inside the machine skip it.
        if (!m_onStateMachine || (m_onStateMachine && !m_wasInitialized))
        {
            PlayerController player = PlayerController.GetInstance();
            player.CurrentClass.controller.ApplyRootMotion = false;
            m_wasInitialized = true;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine)
        {
            PlayerController player = PlayerController.GetInstance();
            player.CurrentClass.controller.ApplyRootMotion = true;
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            PlayerController player = PlayerController.GetInstance();
            player.CurrentClass.controller.ApplyRootMotion = true;
        }

        // Reset on every machine exit, in either mode, so the next machine or state entry acts
        // again.
        m_wasInitialized = false;
    }
}
