/*
 * Turns a creature's head and body toward its combat target with a LookAtIK solver. Start
 * subscribes to the CombatController's TargetChanged event. The handler aims the solver at the
 * target's hit_marker child, or at its root, and falls back to the default target when there is
 * none. Update blends the head and body weights toward 1 while a non-default target is set and the
 * creature is active and alive, and toward 0 otherwise.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class CreatureHeadIK : MonoBehaviour
{
    public bool IsActive { get => m_isActive; set => m_isActive = value; }

    [SerializeField] private LookAtIK m_lookAtIK;
    [SerializeField] private Transform m_defaultLookAtTarget;
    [SerializeField] private float m_smoothing;
    [SerializeField] private bool m_isActive = true;

    private CombatController m_combatController;
    private Character m_character;
    private bool m_isDead;

    private void Start()
    {
        m_combatController = GetComponent<CombatController>();
        m_combatController.TargetChanged += HandleCombatTargetChanged;
        m_lookAtIK.solver.target = m_defaultLookAtTarget;
        m_isDead = false;
    }

    private void OnDestroy()
    {
        if(m_combatController != null)
        {
            m_combatController.TargetChanged -= HandleCombatTargetChanged;
        }
    }

    private void OnDead()
    {
        m_isDead = true;
    }

    private void Update()
    {
        float targetWeight = (m_isActive && !m_isDead && m_lookAtIK.solver.target != null && m_lookAtIK.solver.target != m_defaultLookAtTarget) ? 1f : 0f;

        // MoveTowards changes each weight by at most m_smoothing times the TimeManager delta per
        // frame. For example, smoothing 2 with a 0.02 s step moves 0.04 per frame, so a full blend
        // from 0 to 1 takes 25 frames.
        m_lookAtIK.solver.headWeight = Mathf.MoveTowards(m_lookAtIK.solver.headWeight, targetWeight, m_smoothing * TimeManager.deltaTime);
        m_lookAtIK.solver.bodyWeight = Mathf.MoveTowards(m_lookAtIK.solver.bodyWeight, targetWeight, m_smoothing * TimeManager.deltaTime);
    }

    private void HandleCombatTargetChanged()
    {
        if(m_combatController.CurrentTarget != null)
        {
            Transform root = m_combatController.CurrentTarget.transform;
            Transform target = root.Find("hit_marker");
            m_lookAtIK.solver.target = target != null ? target : root;
        }
        else
        {
            m_lookAtIK.solver.target = m_defaultLookAtTarget;
        }
    }

}
