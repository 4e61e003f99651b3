/*
 * Links a creature's Animator to its RAIN AI: Pre copies the animator's IsHit flag into working
 * memory before the mind runs, Post sets ShouldMove from MoveInput, and the hit and stun handlers
 * set animator parameters directly.
 */
using UnityEngine;
using RAIN.Core;
using RAIN.Action;
using RAIN.Navigation;
using RAIN.Entities;
using RAIN.Motion;
using RAIN.Minds;
using RAIN.Animation;
using RAIN.BehaviorTrees;
using RAIN.Perception;
using RAIN.Representation;
using RAIN.Memory;
using RAIN.Serialization;
using RAIN.Navigation.Targets;

[RAINSerializableClass, RAINElement("CreaturePassiveAnimationModule")]
public class CreaturePassiveAnimationModule : CustomAIElement
{
    Animator m_animator;

	public CreaturePassiveAnimationModule()
	{
	}
	
	public override void AIInit()
	{
		base.AIInit();
        // Other members use this without a null check, so AIInit must run first.
        m_animator = AI.Body.GetComponentInChildren<Animator>();
	}
	
	public override void Pre()
	{
		base.Pre();

	    AI.WorkingMemory.SetItem<bool>("isHit", m_animator.GetBool("IsHit"));
	}

	public override void Post()
	{
		base.Post();

	    float moveInput = m_animator.GetFloat("MoveInput");
	    // Acts as a dead zone: a MoveInput of 0.15 gives false, and -0.3 gives true.
	    m_animator.SetBool("ShouldMove", Mathf.Abs(moveInput) > 0.2f);

	}

    public void OnHit(AttackHitInfo hitInfo)
    {
        if (hitInfo.canStagger)
        {
            m_animator.SetTrigger("Hit");
        }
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
    {}
}
