using RAIN.Core;
using RAIN.Perception.Sensors;
using RAIN.Serialization;
using UnityEngine;

/// <summary>
/// Base of the AI's combat modules. The opponent is the target of the body's AICombatController;
/// enemies seen by the visual sensor, or that hit the character, are registered with it (and the
/// character with theirs), and a dead character leaves every fight.
/// </summary>
[RAINSerializableClass]
public abstract class AICombatModule : CustomAIElement
{
	protected Animator m_animator = null;
	protected Character m_character = null;
	protected AICombatController m_combatController = null;
	protected GameObject m_opponent = null;
	protected Character m_opponentCharacter = null;
	protected CombatController m_opponentCombatController = null;

	public GameObject Opponent {
		get { return m_opponent; }
	}

	/// <summary>
	/// Horizontal distance to the opponent; infinity while there is none.
	/// </summary>
	public float DistanceToOpponent {
		get { return m_opponent != null ? CalculateDistanceToTarget(this.AI.Body.transform.position, m_opponent.transform.position) : float.PositiveInfinity; }
	}

	/// <summary>
	/// Set by the controller when the weapon is drawn or put away.
	/// </summary>
	public bool IsInCombatStance { get; set; }

	protected bool IsInCombat { get; set; }

	protected bool IsDead { get; private set; }

	public override void AIInit () {
		base.AIInit();

		m_animator = this.AI.Body.GetComponentInChildren<Animator>();
		m_character = this.AI.Body.GetComponent<Character>();
		m_combatController = this.AI.Body.GetComponent<AICombatController>();
		m_combatController.CombatStarted += HandleCombatStarted;
		m_combatController.TargetChanged += HandleTargetChanged;
	}

	/// <summary>
	/// Registers the enemies the visual sensor sees.
	/// </summary>
	public override void Pre () {
		base.Pre();

		VisualSensor sensor = this.AI.Senses.GetSensor("VisualSensor") as VisualSensor;
		if (sensor != null && !IsDead) {
			foreach (GameObject seen in sensor.Sense(this.AI.Body.transform.position)) {
				Character character = seen.GetComponent<Character>();
				if (character != null && character != m_character && RPGUtils.AreCharactersEnemies(character, m_character)) {
					OnRegisterOpponent(character);
				}
			}
		}
	}

	protected virtual void HandleCombatStarted() {
	}

	/// <summary>
	/// Follows the combat controller's target.
	/// </summary>
	protected virtual void HandleTargetChanged() {
		m_opponentCharacter = m_combatController.CurrentTarget;
		m_opponent = (m_opponentCharacter != null ? m_opponentCharacter.gameObject : null);
		m_opponentCombatController = (m_opponentCharacter != null ? m_opponentCharacter.GetComponent<CombatController>() : null);
	}

	/// <summary>
	/// An enemy or neutral attacker becomes an opponent.
	/// </summary>
	public virtual void OnHit(Character attacker) {
		if (attacker != null && (RPGUtils.AreCharactersEnemies(attacker, m_character) || RPGUtils.AreCharactersNeutral(attacker, m_character))) {
			OnRegisterOpponent(attacker);
		}
	}

	public virtual void OnAssistanceRequested(GameObject opponent) {
		OnHit(opponent.GetComponent<Character>());
	}

	/// <summary>
	/// Drops the opponents that have died.
	/// </summary>
	public void OnValidateOpponents() {
		foreach (Character enemy in new System.Collections.Generic.List<Character>(m_combatController)) {
			if (enemy == null || enemy.Health <= 0) {
				m_combatController.OnUnregisterEnemy(enemy);
			}
		}
	}

	/// <summary>
	/// Leaves every fight, on both sides, and plays the death.
	/// </summary>
	public virtual void OnDead() {
		IsDead = true;
		this.AI.WorkingMemory.SetItem<bool>("isDead", true);

		foreach (Character enemy in new System.Collections.Generic.List<Character>(m_combatController)) {
			CombatController enemyCombatController = enemy.GetComponent<CombatController>();
			if (enemyCombatController != null) {
				enemyCombatController.OnUnregisterEnemy(m_character);
			}
			m_combatController.OnUnregisterEnemy(enemy);
		}
		m_combatController.IsAlerted = false;

		if (m_animator != null) {
			m_animator.SetTrigger("Die");
		}
	}

	protected void OnRegisterOpponent(Character opponent) {
		if (!IsDead && m_combatController.OnRegisterEnemy(opponent)) {
			CombatController opponentCombatController = opponent.GetComponent<CombatController>();
			if (opponentCombatController != null) {
				opponentCombatController.OnRegisterEnemy(m_character);
			}
		}
	}

	/// <summary>
	/// Horizontal distance only: the target's height is replaced by its own.
	/// </summary>
	protected float CalculateDistanceToTarget(Vector3 self, Vector3 target) {
		target.y = self.y;
		return Vector3.Distance(self, target);
	}
}
