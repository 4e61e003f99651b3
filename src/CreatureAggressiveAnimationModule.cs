/*
 * Bridges a creature's Animator and its RAIN AI working memory: Pre copies the animator's hit and
 * attack flags into memory, and Post writes movement and flee parameters back into the animator.
 * Hit, death and stun handlers set animator state directly, and AIInit must run first so the
 * Animator is found.
 */
using UnityEngine;
using RAIN.Core;
using RAIN.Serialization;

[RAIN.Core.RAINElement("CreatureAggressiveAnimationModule")]
[RAINSerializableClass]
public class CreatureAggressiveAnimationModule : CustomAIElement {
	Animator m_animator;

	public CreatureAggressiveAnimationModule() { }
	public override void AIInit()
	{
		base.AIInit();
		// The Animator comes from the AI body's children, and every other method uses it.
		m_animator = AI.Body.GetComponentInChildren<Animator>();
	}

	public override void Pre()
	{
		base.Pre();
		AI.WorkingMemory.SetItem<bool>("isHit", m_animator.GetBool("IsHit"));
		AI.WorkingMemory.SetItem<bool>("isAttacking", m_animator.GetBool("IsAttacking"));
	}
	public override void Post()
	{
		base.Post();
		// For example, MoveVertical 0.3 and MoveHorizontal 0.4 give a MoveInput of 0.5.
		Vector2 move = new Vector2(m_animator.GetFloat("MoveVertical"), m_animator.GetFloat("MoveHorizontal"));
		float inputSpeed = move.magnitude;
		m_animator.SetFloat("MoveInput", inputSpeed);

		// A MoveInput of 0.1 or less leaves ShouldMove false.
		m_animator.SetBool("ShouldMove", Mathf.Abs(inputSpeed) > 0.1f);
        m_animator.SetBool("ShouldFlee", AI.WorkingMemory.GetItem<bool>("shouldFlee"));
    }

    public void OnHit(AttackHitInfo hitInfo)
    {
        // Only hits that can stagger fire the Hit trigger.
        if (hitInfo.canStagger)
        {
            m_animator.SetTrigger("Hit");
        }
    }

    public void OnDead()
    {
        // Clears a pending Hit trigger so it does not fire after death.
        m_animator.ResetTrigger("Hit");
        m_animator.SetBool("Attack", false);
    }

    public void OnStunBegin()
    {
        m_animator.SetBool("IsStunned", true);
    }

    public void OnStunEnd()
    {
        m_animator.SetBool("IsStunned", false);
    }

    public void OnKnockDownBegin()
    {
    }

    public void OnKnockDownEnd()
    {
    }
}
