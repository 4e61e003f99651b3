/*
 * Mirrors a creature's Character stats and animator status into RAIN working memory: AIInit seeds
 * health, stamina, their maxima and the dead and stunned flags, and Pre refreshes them each tick.
 * Pre also blocks energy regeneration while the animator reports a hit.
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

[RAINSerializableClass, RAINElement("CreatureSharedStatusModule")]
public class CreatureSharedStatusModule : CustomAIElement
{
    Animator m_animator;
	Character m_character;

	public CreatureSharedStatusModule()
	{
	}
	
	public override void AIInit()
	{
		base.AIInit();
        m_animator = AI.Body.GetComponentInChildren<Animator>();
		m_character = AI.Body.GetComponent<Character>();

		AI.WorkingMemory.SetItem<int>("health", m_character.Health);
		AI.WorkingMemory.SetItem<int>("stamina", m_character.Energy);
		AI.WorkingMemory.SetItem<int>("maxHealth", m_character.Stats.MaxHealth);
		AI.WorkingMemory.SetItem<int>("maxStamina", m_character.Stats.MaxEnergy);
		// isDead is only set here, and Pre never updates it.
		AI.WorkingMemory.SetItem<bool>("isDead", false);
		AI.WorkingMemory.SetItem<bool>("isStunned", false);
	}
	
	public override void Pre()
	{
		base.Pre();

	    // Without an Animator both flags read false, so regen stays allowed and isStunned stays
	    // false.
	    bool isHit = m_animator != null ? m_animator.GetBool("IsHit") : false;
	    bool isStunned = m_animator != null ? m_animator.GetBool("IsStunned") : false;

	    m_character.AllowEnergyRegen = !isHit;

		AI.WorkingMemory.SetItem<int>("health", m_character.Health);
		// Health 30 of a max of 120 gives 25, and the int cast truncates, so 119 of 120 gives 99.
		AI.WorkingMemory.SetItem<int>("healthPercentage", (int) (((float) m_character.Health / (float)m_character.Stats.MaxHealth) * 100.0f));
		AI.WorkingMemory.SetItem<int>("stamina", m_character.Energy);
		AI.WorkingMemory.SetItem<int>("maxHealth", m_character.Stats.MaxHealth);
		AI.WorkingMemory.SetItem<int>("maxStamina", m_character.Stats.MaxEnergy);
		AI.WorkingMemory.SetItem<bool>("isStunned", isStunned);
    }
}
