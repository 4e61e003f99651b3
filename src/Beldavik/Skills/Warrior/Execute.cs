/*
 * Warrior strike that either kills a weakened target outright or lands an unblockable, boosted
 * hit. OnInit finds SwordStatus on the current class's first two weapon models. OnAnimationStart
 * hooks CalculateSustainedDamage into each sword's damage solver and sets an override hit effect
 * and trails. OnAnimationEnd unhooks them and expires the skill.
 */
namespace Beldavik.Skills.Warrior
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "New Execute Rank", menuName = "Example Studio/Skills/Warrior/Execute")]
	public class Execute : SkillInstance
	{
		/// <summary>
		/// Fraction of the defender's max health at or below which the hit executes.
		/// </summary>
		[Range(0f, 1f)]
		[SerializeField]
		private float m_healthForSuccessfulAttemp;

		/// <summary>
		/// Extra damage in percent for a failed execute, added to the attacker's DamageMultiplier
		/// as value / 100.
		/// </summary>
		[MinValue(0)]
		[SerializeField]
		private int m_damageMultiplierIfAttempFails;
		
		[SerializeField]
		private GameObject m_hitEffectPrefab;

		private SwordStatus m_rightHandSword;
		private SwordStatus m_leftHandSword;

		private CombatVisualEffect m_hitEffect;

		public override bool CanBeAborted 
		{
			get
			{
				return false;
			}
		}

		public override void OnCreate ()
		{
			m_hitEffect = CombatUtils.InstantiateVisualEffect (m_hitEffectPrefab);
		}

		protected override void OnCleanup ()
		{
			CombatUtils.DestroyVisualEffect (m_hitEffect);
		}
		
		protected override void OnInit (Skill skill)
		{
			PlayerController controller = PlayerController.GetInstance ();
			PlayerClass playerClass = controller.CurrentClass;

			// A class with fewer than two weapon models leaves the missing hand null, and that
			// hand is skipped in the animation hooks.
			m_rightHandSword = playerClass.weaponModels.Count > 0 ? playerClass.weaponModels[0].GetComponent<SwordStatus> () : null;
			m_leftHandSword = playerClass.weaponModels.Count > 1 ? playerClass.weaponModels[1].GetComponent<SwordStatus> () : null;
		}
		
		public override void OnAnimationStart()
		{
			if(m_rightHandSword != null)
			{
				m_rightHandSword.CustomDamageSolver += CalculateSustainedDamage;
				m_rightHandSword.OverrideCharacterHitEffect = m_hitEffect;
				m_rightHandSword.ShowTrails = true;
			}
			if(m_leftHandSword != null)
			{
				m_leftHandSword.CustomDamageSolver += CalculateSustainedDamage;
				m_leftHandSword.OverrideCharacterHitEffect = m_hitEffect;
				m_leftHandSword.ShowTrails = true;
			}
		}
		
		public override void OnAnimationEnd ()
		{
			if(m_rightHandSword != null)
			{
				m_rightHandSword.CustomDamageSolver -= CalculateSustainedDamage;
				m_rightHandSword.OverrideCharacterHitEffect = null;
				m_rightHandSword.ShowTrails = false;
			}
			if(m_leftHandSword != null)
			{
				m_leftHandSword.CustomDamageSolver -= CalculateSustainedDamage;
				m_leftHandSword.OverrideCharacterHitEffect = null;
				m_leftHandSword.ShowTrails = false;
			}

			Expire ();
		}
		
		private void CalculateSustainedDamage(Character defender, Character attacker, AttackHitInfo hitInfo, out int damageDone, out bool isCritical)
		{
			damageDone = 0;
			isCritical = false;
			
			// Example: MaxHealth 1000 with a fraction of 0.2 gives a threshold of 200. A defender
			// at 150 then takes 151 damage, one more than its health, and the hit is reported as
			// critical.
			bool isExecuted = defender.Health <= (int)(defender.Stats.MaxHealth * m_healthForSuccessfulAttemp);
			if(isExecuted)
			{
				damageDone = defender.Health + 1;
				isCritical = true;
				defender.TakeDamage (attacker, damageDone);
			}
			else
			{
				CharacterStats characterStats = attacker.Stats as CharacterStats;
				float percentageMul = m_damageMultiplierIfAttempFails / 100f;
				if(characterStats != null)
				{
					// The multiplier is raised only for this one calculation and lowered right
					// after it; a value of 50 adds 0.5 for this hit.
					characterStats.DamageMultiplier += percentageMul;
				}
				
				// A failed execute cannot be blocked, because this flag is passed into the
				// standard damage calculation.
				hitInfo.canBeBlocked = false;
				
				RPGUtils.CalculateStandardDamage (defender, attacker, hitInfo, out damageDone, out isCritical);
				
				if(characterStats != null)
				{
					characterStats.DamageMultiplier -= percentageMul;
				}
			}
		}

		public override SkillInstance Clone ()
		{
			return Clone<Execute>();
		}

		public override bool CopyTo (SkillInstance destination)
		{
			Execute destinationSpell = destination as Execute;
			// Only the tuning fields and the prefab are copied. The hit effect instance and the
			// sword references come from OnCreate and OnInit.
			if(destinationSpell != null)
			{
				destinationSpell.m_healthForSuccessfulAttemp = m_healthForSuccessfulAttemp;
				destinationSpell.m_damageMultiplierIfAttempFails = m_damageMultiplierIfAttempFails;
				destinationSpell.m_hitEffectPrefab = m_hitEffectPrefab;
				return true;
			}
			return false;
		}
	}
}
