/*
 * Casts a burst of ice from the player that damages and may freeze the characters it touches.
 * OnCreate caches the player's Character and CombatController and builds the ice effect once.
 * OnExecute plays that effect in front of the player and hooks both its expiry and its
 * IceShattererCollisionHelper's Collided event. Each collision with a character the player may
 * damage deals ice damage, rolls a freeze and picks a target if the player has none. When the
 * effect expires, both handlers are unhooked and the skill expires; OnCleanup destroys the effect.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Skills.Mage
{
	/// <summary>
	/// Freeze the target
	/// </summary>
	[CreateAssetMenu( fileName = "New IceShatterer Rank", menuName = "PelroRa/Skills/Mage/Ice Shatterer" )]
	public class IceShatterer : SkillInstance
	{
		[MinValue( 1 ), SerializeField]
		private int m_damage = 0;

		[MinValue( 0.0f ), SerializeField]
		private float m_freezeDuration = 0.0f;

		/// <summary>
		/// Percent chance per hit, compared against a roll of 0 to 99, so 0 never passes this roll
		/// and 100 always does.
		/// </summary>
		[Range( 0, 100 ), SerializeField]
		private int m_chanceToFreeze = 0;

		[SerializeField]
		private GameObject m_iceEffectPrefab;

		[SerializeField]
		private Material m_iceMaterial;

		[SerializeField]
		private Vector3 m_iceEffectOffset;

		private Character m_playerCharacter;
		private CombatController m_playerCombatController;
		private CombatVisualEffect m_iceEffect;

		public override bool CanBeAborted { get { return false; } }

		public override void OnCreate()
		{
			PlayerController playerController = PlayerController.GetInstance();

			m_playerCharacter = playerController.GetComponent<Character>();
			m_playerCombatController = playerController.GetComponent<CombatController>();
			// Built once per skill instance and replayed on every execute; OnCleanup destroys it.
			m_iceEffect = CombatUtils.InstantiateVisualEffect( m_iceEffectPrefab );
		}

		protected override void OnCleanup()
		{
			CombatUtils.DestroyVisualEffect( m_iceEffect );
		}

		public override void OnExecute()
		{
			PlayerController playerController = PlayerController.GetInstance();

			// With no effect there is nothing to wait on, so the skill expires at once.
			if( m_iceEffect != null )
			{
				// The offset is in the player's local space, so it turns with the player.
				PooledParticleEffect iceEffect = m_iceEffect.Play( playerController.transform.TransformPoint( m_iceEffectOffset ), m_playerCombatController.transform.rotation );

				IceShattererCollisionHelper collisionHelper = iceEffect.GetComponent<IceShattererCollisionHelper>();

				if( collisionHelper != null )
				{
					// Both handlers are removed again in HandleImpactEffectExpired, so a reused
					// effect does not call back into this skill.
					iceEffect.Expired += HandleImpactEffectExpired;
					collisionHelper.Collided += HandleImpactEffectCollision;
				}
			}
			else
			{
				Expire();
			}
		}

		public override SkillInstance Clone() { return Clone<IceShatterer>(); }

		public override bool CopyTo( SkillInstance destination )
		{
			IceShatterer target = destination as IceShatterer;
			if( target != null )
			{
				target.m_damage = m_damage;
				target.m_freezeDuration = m_freezeDuration;
				target.m_chanceToFreeze = m_chanceToFreeze;
				target.m_iceEffectPrefab = m_iceEffectPrefab;
				target.m_iceMaterial = m_iceMaterial;
				target.m_iceEffectOffset = m_iceEffectOffset;

				return true;
			}

			return false;
		}

		private void HandleImpactEffectExpired( PooledParticleEffect impactEffect )
		{
			IceShattererCollisionHelper collisionHelper = impactEffect.GetComponent<IceShattererCollisionHelper>();
			collisionHelper.Collided -= HandleImpactEffectCollision;

			impactEffect.Expired -= HandleImpactEffectExpired;

			Expire();
		}

		private void HandleImpactEffectCollision( Character character )
		{
			if( RPGUtils.IsAllowedToDoDamage( m_playerCharacter, character ) )
			{
				DoDamageToCharacter( character );
				ApplyFreezingEffect( character );

				// Only fills an empty target, so the first character hit becomes the target and an
				// existing target is kept.
				if( m_playerCombatController.CurrentTarget == null )
				{
					m_playerCombatController.CurrentTarget = character;
				}
			}
		}

		private void DoDamageToCharacter( Character character )
		{
			int finalDamage = 0;
			bool wasCriticalHit = false;
			RPGUtils.CalculateSkillDamage( character, m_playerCharacter, null, 0, ElementalDamage.Ice, m_damage, out finalDamage, out wasCriticalHit );
			DamagePopupManager.ShowStandard( character.transform, finalDamage, wasCriticalHit );

		}
		private void ApplyFreezingEffect( Character character )
		{
			// Uses two separate 0 to 99 rolls: the first must be under m_chanceToFreeze and the
			// second above IceResistance. With chance 30 and resistance 40, a hit freezes when the
			// rolls are 0 to 29 and 41 to 99, about 0.30 × 0.59 ≈ 18 percent of hits; a resistance
			// of 99 or more blocks every freeze.
			int randomChance = Random.Range( 0, 100 );
			int elementalResist = Random.Range( 0, 100 );

			if( randomChance < m_chanceToFreeze && elementalResist > character.Stats.IceResistance )
			{
				FreezeStatus freezeStatus = character.GetOrAddComponent<FreezeStatus>();
				// An active freeze is left as it is, not refreshed or lengthened.
				if( !freezeStatus.IsActive )
				{
					freezeStatus.OnApplyEffect( m_iceMaterial, m_freezeDuration );
				}
			}
		}
	}

}
