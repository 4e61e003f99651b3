/*
 * Damages and knocks down the characters around the player in one call. OnExecute plays the effect
 * at the player and gathers the colliders within m_areaOfEffect on the mask. For each distinct
 * character the player may damage, it deals magical damage, applies a knock-down from the player's
 * position and sets a target if there is none. It then expires at once. OnCreate caches the
 * player's components and the effect, and OnCleanup destroys the effect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beldavik.Skills.Mage
{
	/// <summary>
	/// Emit a circle around the player and knock them down.
	/// </summary>
	[CreateAssetMenu( fileName = "New Shockwave Rank", menuName = "PelroRa/Skills/Mage/Shockwave" )]
	public class Shockwave : SkillInstance
	{
		/// <summary>
		/// The minimum is 0 here, unlike the 1 required by IceShatterer and LightningStrike.
		/// </summary>
		[MinValue( 0 ), SerializeField]
		private int m_damage = 0;

		[MinValue( 0.0f ), SerializeField]
		private float m_knockDownDuration = 0.0f;

		[MinValue( 0.0f ), SerializeField]
		private float m_areaOfEffect = 0.0f;

		/// <summary>
		/// Every collider found on these layers is read as a CharacterHitbox, so the mask should
		/// cover only hitbox layers.
		/// </summary>
		[SerializeField]
		private LayerMask m_areaOfEffectMask;

		[SerializeField]
		private GameObject m_shockwaveEffectPrefab;

		private CombatController m_playerCombatController;

		private Character m_playerCharacter;
		private CombatVisualEffect m_shockwaveEffect;

		public override bool CanBeAborted { get { return false; } }

		public override void OnCreate()
		{
			PlayerController playerController = PlayerController.GetInstance();

			m_playerCharacter = playerController.GetComponent<Character>();
			m_playerCombatController = playerController.GetComponent<CombatController>();
			m_shockwaveEffect = CombatUtils.InstantiateVisualEffect( m_shockwaveEffectPrefab );
		}

		protected override void OnCleanup()
		{
			CombatUtils.DestroyVisualEffect( m_shockwaveEffect );
		}

		public override void OnExecute()
		{
			if( m_shockwaveEffect != null )
			{
				m_shockwaveEffect.Play( m_playerCharacter.transform.position );
			}

			// Centred on the player's position at cast time; colliders that touch the sphere
			// count, not only those whose centre lies inside it.
			Collider[] colliders = Physics.OverlapSphere( m_playerCharacter.transform.position, m_areaOfEffect, m_areaOfEffectMask.value );
			HashSet<Character> hitCharacters = new HashSet<Character>();
			foreach( Collider collider in colliders )
			{
				CharacterHitbox hitbox = collider.GetComponent<CharacterHitbox>();
				Character enemyCharacter = hitbox.Character;
				// One character with several hitboxes in range is damaged and knocked down only
				// once.
				if( enemyCharacter != null && hitCharacters.Add( enemyCharacter ) )
				{
					if( RPGUtils.IsAllowedToDoDamage( m_playerCharacter, enemyCharacter ) )
					{
						DoDamageToCharacter( enemyCharacter );
						ApplyKnockDownStatus( enemyCharacter );

						if( m_playerCombatController.CurrentTarget == null )
						{
							m_playerCombatController.CurrentTarget = enemyCharacter;
						}
					}
				}
			}
			// There is no duration: the skill ends in the same call that applied its hits.
			Expire();
		}

		private void DoDamageToCharacter( Character enemyCharacter )
		{
			int finalDamage = 0;
			bool wasCriticalHit = false;

			// Damage is passed as AttackType.Magical rather than as an elemental type like the
			// other mage skills.
			RPGUtils.CalculateSkillDamage( enemyCharacter, m_playerCharacter, AttackType.Magical, m_damage, null, 0, out finalDamage, out wasCriticalHit );
			DamagePopupManager.ShowStandard( enemyCharacter.transform, finalDamage, wasCriticalHit );

		}

		private void ApplyKnockDownStatus( Character enemyCharacter )
		{
			KnockDownStatus knockdownStatus = enemyCharacter.GetOrAddComponent<KnockDownStatus>();
			// The player's position is given as the knock-down origin.
			knockdownStatus.OnApplyEffect( m_playerCharacter, m_knockDownDuration, m_playerCharacter.transform.position );
		}

		public override SkillInstance Clone() { return Clone<Shockwave>(); }

		public override bool CopyTo( SkillInstance destination )
		{
			Shockwave target = destination as Shockwave;
			if( target != null )
			{
				target.m_damage = m_damage;
				target.m_knockDownDuration = m_knockDownDuration;
				target.m_areaOfEffect = m_areaOfEffect;
				target.m_areaOfEffectMask = m_areaOfEffectMask;
				target.m_shockwaveEffectPrefab = m_shockwaveEffectPrefab;
				return true;
			}

			return false;
		}
	}
}
