using RAIN.Core;
using RAIN.Serialization;
using UnityEngine;

/// <summary>
/// Class that contains method callbacks for an AI shared status module 
/// </summary>
[RAINSerializableClass, RAINElement("AISharedStatusModule")]
public class AISharedStatusModule : CustomAIElement, IRequireRuntimeAnimator {

	// The animator
	private Animator m_animator = null;
	// The character
	private Character m_character = null;

	/// <summary>
	/// Called to initilized the AI
	/// </summary>
	public override void AIInit () {
		base.AIInit();

		m_animator = this.AI.Body.GetComponentInChildren<Animator>();
		// Precondition: the body must carry a Character, since AIInit and every Pre dereference it
		// without a check.
		m_character = this.AI.Body.GetComponent<Character>();
		this.AI.WorkingMemory.SetItem<int>("health", m_character.Health);
		this.AI.WorkingMemory.SetItem<int>("stamina", m_character.Energy);
		this.AI.WorkingMemory.SetItem<int>("maxHealth", m_character.Stats.MaxHealth);
		this.AI.WorkingMemory.SetItem<int>("maxStamina", m_character.Stats.MaxEnergy);
		this.AI.WorkingMemory.SetItem<bool>("isDead", false);
		this.AI.WorkingMemory.SetItem<bool>("isStunned", false);
		this.AI.WorkingMemory.SetItem<bool>("isKnockedDown", false);
	}

	/// <summary>
	/// Called pre each cycle of the AI
	/// </summary>
	public override void Pre () {
		base.Pre();
		
		// Without an animator every state reads false, so regen stays enabled and both stun flags
		// are cleared.
		bool isBlocking = (m_animator != null ? m_animator.GetBool("IsBlocking") : false);
		bool isHit = (m_animator != null ? m_animator.GetBool("IsHit") : false);
		bool isStunned = (m_animator != null ? m_animator.GetBool("IsStunned") : false);
		bool isKnockedDown = (m_animator != null ? m_animator.GetBool("IsKnockedDown") : false);

        // Since we use a custom stamina system, where stamina regen is not always active
        m_character.AllowEnergyRegen = !(isBlocking || isHit);

		// Refreshed every cycle, so the max values follow stat changes made after init.
		this.AI.WorkingMemory.SetItem<int>("health", m_character.Health);
		this.AI.WorkingMemory.SetItem<int>("stamina", m_character.Energy);
		this.AI.WorkingMemory.SetItem<int>("maxHealth", m_character.Stats.MaxHealth);
		this.AI.WorkingMemory.SetItem<int>("maxStamina", m_character.Stats.MaxEnergy);
		// isDead is set only at init and is never updated in this cycle.
		this.AI.WorkingMemory.SetItem<bool>("isStunned", isStunned);
		this.AI.WorkingMemory.SetItem<bool>("isKnockedDown", isKnockedDown);
	}
	
	/// <summary>
	/// Set the animator
	/// </summary>
	/// <param name="animator">The animator</param>
	public void SetAnimator(Animator animator) {
		// Replaces the animator found in AIInit, so later cycles read the new one.
		m_animator = animator;
	}
}
