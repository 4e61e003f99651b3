using System.Collections;
using RAIN.Core;
using RAIN.Serialization;
using UnityEngine;

/// <summary>
/// Combat module of sword-and-shield foes: keeps the opponent and its distance in working memory,
/// draws or puts away the weapon with combat, tells the opponent of its attacks and blocks the
/// opponent's attacks that can be blocked.
/// </summary>
[RAINSerializableClass, RAINElement("AIMeleeCombatModule")]
public class AIMeleeCombatModule : AICombatModule {

	public override void Pre () {
		base.Pre();

		IsInCombat = m_combatController.IsInCombat;
		this.AI.WorkingMemory.SetItem<float>("distanceToOpponent", DistanceToOpponent);

		if (m_animator != null) {
			if (IsInCombat && !IsInCombatStance) {
				m_animator.SetTrigger("EnterCombat");
			} else {
				m_animator.ResetTrigger("EnterCombat");
			}
			if (!IsInCombat && IsInCombatStance) {
				m_animator.SetTrigger("EnterExploration");
			} else {
				m_animator.ResetTrigger("EnterExploration");
			}
		}
	}

	protected override void HandleTargetChanged() {
		base.HandleTargetChanged();

		this.AI.WorkingMemory.SetItem<GameObject>("opponent", m_opponent);
	}

	/// <summary>
	/// Tells the opponent which attack clip starts, so it can react in step with it.
	/// </summary>
	public void OnAttackStart(string clipID) {
		if (m_opponent != null) {
			m_opponent.SendMessage("OnSynchroniseWithOpponentAttack", clipID, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Plays the block that answers the opponent's attack; -1 means the attack cannot be blocked.
	/// No block starts while dead or attacking.
	/// </summary>
	public IEnumerator OnAttemptBlock(int blockID) {
		if (blockID < 0 || IsDead || m_animator == null || m_animator.GetBool("IsAttacking")) {
			yield break;
		}

		m_animator.SetInteger("BlockID", blockID);
		m_animator.SetTrigger("Block");
	}

	/// <summary>
	/// The block takes the blow, so a hit reaction queued before it is dropped.
	/// </summary>
	public void OnBlocking() {
		m_animator.ResetTrigger("Hit");
	}
}
