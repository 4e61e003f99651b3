using RAIN.Core;
using RAIN.Serialization;
using UnityEngine;

/// <summary>
/// Class that contains method callbacks for an AI ranged module 
/// </summary>
[RAINSerializableClass, RAINElement("AIRangedCombatModule(Abstract)")]
public class AIRangedCombatModule : AICombatModule {

	// Cached aim ik
	protected RootMotion.FinalIK.AimIK m_aimIK = null;

	/// <summary>
	/// Gets or sets the strength of the aim according to the distance
	/// </summary>
	public AnimationCurve AimStrengthByDistance {
		get;
		set;
	}

	/// <summary>
	/// Gets or sets a value indicating whether to go to last know position
	/// </summary>
	protected bool GoToLastKnowPosition {
		get { return this.AI.WorkingMemory.GetItem<bool>("goToLastKnowPosition"); }
		set { this.AI.WorkingMemory.SetItem<bool>("goToLastKnowPosition", value); }
	}

	/// <summary>
	/// Called to initilized the AI
	/// </summary>
	public override void AIInit () {
		base.AIInit();

		IsInCombat = false;
		AimStrengthByDistance = null;

		this.AI.WorkingMemory.SetItem<bool>("isDodging", false);
		this.AI.WorkingMemory.SetItem<bool>("isHit", false);
		this.AI.WorkingMemory.SetItem<float>("distanceToOpponent", float.PositiveInfinity);
		this.AI.WorkingMemory.SetItem<Vector3>("lastKnownOpponentPosition", this.AI.Body.transform.position);
		this.AI.WorkingMemory.SetItem<int>("opponentHealth", 0);
		this.AI.WorkingMemory.SetItem<bool>("isActiveTarget", false);
	}

	/// <summary>
	/// Called when the combat was started
	/// </summary>
	protected override void HandleCombatStarted() {
		if (!IsDead) {
			if (m_aimIK == null) {
				m_aimIK = this.AI.Body.GetComponentInChildren<RootMotion.FinalIK.AimIK>();
			}
			SquadMember squadMember = this.AI.Body.GetComponent<SquadMember>();
			if (squadMember != null) {
				squadMember.RequestAssistance(m_opponent);
			}
		}
	}
	/// <summary>
	/// Method called when the target was changed
	/// </summary>
	protected override void HandleTargetChanged() {
		base.HandleTargetChanged();

		this.AI.WorkingMemory.SetItem<GameObject>("opponent", m_opponent);
	}

	/// <summary>
	/// Called pre each cycle of the AI
	/// </summary>
	public override void Pre () {
		base.Pre();

		// Mirrors the memory flag into the controller every cycle, so an alert raised in
		// OnInvestigateArea lasts only while goToLastKnowPosition stays true.
		m_combatController.IsAlerted = GoToLastKnowPosition;
		IsInCombat = m_combatController.IsInCombat;

		if (m_opponent != null) {
			Vector3 flankingSlotPosition = this.AI.WorkingMemory.GetItem<Vector3>("flankingSlotPosition");

			// Distance to the flanking slot is computed even when no slot was written; the memory
			// then yields its default vector.
			this.AI.WorkingMemory.SetItem<float>("distanceToOpponent", CalculateDistanceToTarget(this.AI.Body.transform.position, m_opponent.transform.position));
			this.AI.WorkingMemory.SetItem<float>("distanceToFlankingSlot", CalculateDistanceToTarget(this.AI.Body.transform.position, flankingSlotPosition));
			this.AI.WorkingMemory.SetItem<Vector3>("lastKnownOpponentPosition", m_opponent.transform.position);
			this.AI.WorkingMemory.SetItem<int>("opponentHealth", m_opponentCharacter.Health);
			if (m_opponentCombatController != null) {
				// Counts as the active target when the opponent is focused on this character or
				// has only one enemy in total.
				this.AI.WorkingMemory.SetItem<bool>("isActiveTarget", (m_opponentCombatController.CurrentTarget == m_character || m_opponentCombatController.EnemyCount == 1));
			} else {
				// An opponent without a combat controller is always treated as targeting this
				// character.
				this.AI.WorkingMemory.SetItem<bool>("isActiveTarget", true);
			}
			this.AI.WorkingMemory.SetItem<bool>("isFacingOpponent", CheckIfFacingOpponent());
		} else {
			// Infinity rather than zero keeps range checks like "distance < x" false while there
			// is no opponent.
			this.AI.WorkingMemory.SetItem<float>("distanceToOpponent", float.PositiveInfinity);
			this.AI.WorkingMemory.SetItem<int>("opponentHealth", 0);
			// With no opponent the flag stays true, unlike the init value of false.
			this.AI.WorkingMemory.SetItem<bool>("isActiveTarget", true);
			this.AI.WorkingMemory.SetItem<bool>("isFacingOpponent", false);
		}

		this.AI.WorkingMemory.SetItem<bool>("isDodging", (m_animator != null ? m_animator.GetBool("IsDodging") : false));
		this.AI.WorkingMemory.SetItem<bool>("isHit", (m_animator != null ? m_animator.GetBool("IsHit") : false));

		if (m_aimIK != null && m_animator != null) {
			float distanceFactor = 1f;
			if (AimStrengthByDistance != null && m_opponent != null) {
				float distance = Vector3.Distance(AI.Body.transform.position, m_opponent.transform.position);
				// Scales the animator's aim weight by distance, e.g. an animator weight of 1 and a
				// curve value of 0.5 give a target of 0.5.
				distanceFactor *= AimStrengthByDistance.Evaluate(distance);
			}
			// Eases the IK weight by at most 8 units per second, so a full swing from 0 to 1 takes
			// about 0.125 s instead of snapping.
			m_aimIK.solver.IKPositionWeight = Mathf.MoveTowards(m_aimIK.solver.IKPositionWeight, m_animator.GetFloat("AimIKWeight") * distanceFactor, 8f * TimeManager.deltaTime);
		}

		if (m_animator != null) {
			// Exploration is not entered while heading to the last known position, so the combat
			// stance holds during the search.
			if (!IsInCombat && IsInCombatStance && !GoToLastKnowPosition) {
				m_animator.SetTrigger("EnterExploration");
			} else {
				// Clearing the trigger in the other case stops a trigger set in an earlier cycle
				// from firing late.
				m_animator.ResetTrigger("EnterExploration");
			}
			if (IsInCombat && !IsInCombatStance) {
				m_animator.SetTrigger("EnterCombat");
			} else {
				m_animator.ResetTrigger("EnterCombat");
			}
		}
	}

	/// <summary>
	/// Determine if the facing the opponent.
	/// </summary>
	private bool CheckIfFacingOpponent() {
		Vector3 toOpponent = m_opponent.transform.position - this.AI.Body.transform.position;
		// A dot product of zero or more means the opponent is not behind, so anything within 90
		// degrees of forward, sideways included, counts as facing.
		return Vector3.Dot(toOpponent, this.AI.Body.transform.forward) >= 0f;
	}

	/// <summary>
	/// Method called when the character is hit
	/// </summary>
	/// <param name="attacker">The attacker</param>
	public override void OnHit(Character attacker) {
		if (!IsDead) {
			// Neutral attackers also provoke a response, not only enemies.
			if (RPGUtils.AreCharactersEnemies(attacker, m_character) || RPGUtils.AreCharactersNeutral(attacker, m_character)) {
				if (IsInCombat) {
					OnRegisterOpponent(attacker);
				} else {
					// Outside combat a hit starts a search at the attacker's position rather than
					// an engagement.
					OnInvestigateArea(attacker.transform.position);
				}
			}
		}
	}

	/// <summary>
	/// Method called when assistance was requested
	/// </summary>
	/// <param name="opponent">The opponent</param>
	public override void OnAssistanceRequested(GameObject opponent) {
		// Precondition: opponent must not be null, since its component is fetched before any
		// check.
		Character opponentCharacter = opponent.GetComponent<Character>();
		if (!IsDead) {
			if (RPGUtils.AreCharactersEnemies(opponentCharacter, m_character) || RPGUtils.AreCharactersNeutral(opponentCharacter, m_character)) {
				if (IsInCombat) {
					OnRegisterOpponent(opponentCharacter);
				} else {
					OnInvestigateArea(opponent.transform.position);
				}
			}
		}
	}

	/// <summary>
	/// Method called when the character should investigate an area
	/// </summary>
	/// <param name="area">The area</param>
	protected void OnInvestigateArea(Vector3 area) {
		m_combatController.IsAlerted = true;
		// Setting the flag here also keeps IsAlerted true on later cycles, since Pre copies it
		// into the controller.
		GoToLastKnowPosition = true;
		this.AI.WorkingMemory.SetItem<Vector3>("lastKnownOpponentPosition", area);
	}

	/// <summary>
	/// Method called when the character is dead
	/// </summary>
	public override void OnDead() {
		base.OnDead();

		if (m_animator != null) {
			// Clears pending triggers so no dodge, hit or stance change plays on the dead body.
			m_animator.ResetTrigger("Dodge");
			m_animator.ResetTrigger("Hit");
			m_animator.ResetTrigger("EnterExploration");
			m_animator.ResetTrigger("EnterCombat");
		}

		GoToLastKnowPosition = false;
		IsInCombat = false;
		this.AI.WorkingMemory.SetItem<GameObject>("opponent", null);
	}

}
