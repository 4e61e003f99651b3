/*
 * Hides the player's projectile while a state or sub-state machine is active and restores it
 * afterwards, using the PlayerController singleton rather than the animator. Entry records whether
 * the projectile was visible before hiding it. Exit shows it only in that case, so a projectile
 * already hidden stays hidden.
 */
using UnityEngine;

public class TogglePlayerProjectileOnState : StateMachineBehaviour
{
    // Fields...
    [SerializeField]
    private bool m_onStateMachine;
    private bool m_wasProjectileVisible;

    // Methods...
    private void HideProjectile()
    {
        PlayerController player = PlayerController.GetInstance();
        m_wasProjectileVisible = player.IsProjectileVisible;
        if (m_wasProjectileVisible)
        {
            player.OnHideProjectile();
        }
    }

    private void ShowProjectile()
    {
        PlayerController player = PlayerController.GetInstance();
        if (m_wasProjectileVisible)
        {
            player.OnShowProjectile();
        }
    }

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            HideProjectile();
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine)
        {
            HideProjectile();
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine)
        {
            ShowProjectile();
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            ShowProjectile();
        }
    }
}
