/*
 * Hides an AI's projectile while a state or sub-state machine is active and brings it back
 * afterwards. The enter callbacks find the AIController among the animator's parents and record
 * whether the projectile was showing before hiding it. The exit callbacks show it again only in
 * that case, so a projectile hidden beforehand stays hidden.
 */
using UnityEngine;

public class ToggleAIProjectileOnState : StateMachineBehaviour
{
    // Fields...
    [SerializeField]
    private bool m_onStateMachine;
    private bool m_wasProjectileVisible;

    // Methods...
    private void HideProjectile(Animator animator)
    {
        AIController ai = animator.GetComponentInParent<AIController>();
        if (ai != null)
        {
            m_wasProjectileVisible = ai.IsProjectileVisible;
            if (m_wasProjectileVisible)
            {
                ai.OnHideProjectile();
            }
        }
    }

    private void ShowProjectile(Animator animator)
    {
        AIController ai = animator.GetComponentInParent<AIController>();
        // Each exit looks the controller up again instead of caching it.
        if (ai != null && m_wasProjectileVisible)
        {
            ai.OnShowProjectile();
        }
    }

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            HideProjectile(animator);
        }
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine)
        {
            HideProjectile(animator);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!m_onStateMachine)
        {
            ShowProjectile(animator);
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        if (m_onStateMachine)
        {
            ShowProjectile(animator);
        }
    }
}
