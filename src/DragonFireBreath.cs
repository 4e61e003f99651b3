/*
 * Breath attack group that keeps its fire particles in step with hit detection and pushes one
 * damage value to its breath triggers.
 */
using UnityEngine;

public class DragonFireBreath : UnarmedAttackGroup
{
    [SerializeField] private ParticleSystem m_fireEffect = null;

    /// <summary>
    /// Only triggers of type DragonFireBreathAttackTrigger receive the value; any other trigger in
    /// the group is skipped.
    /// </summary>
    public void SetDamage(int damage)
    {
        foreach(UnarmedAttackStatus attackStatus in UnarmedAttackTriggers)
        {
            if (attackStatus is DragonFireBreathAttackTrigger)
            {
                ((DragonFireBreathAttackTrigger)attackStatus).Damage = damage;
            }
        }
    }

    public override void OnEnableCollision()
    {
        base.OnEnableCollision();

        m_fireEffect.Play();
    }

    public override void OnDisableCollision()
    {
        base.OnDisableCollision();

        m_fireEffect.Stop();
    }
}
