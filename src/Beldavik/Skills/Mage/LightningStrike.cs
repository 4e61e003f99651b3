/*
 * Rains lightning around one point for a set time. OnExecute starts SpawnLightningStrikes as a
 * task. That task fixes the centre on the current target or the player, fires a pooled projectile
 * at a random spot every interval until the duration ends, and then waits for all strikes to
 * finish before calling Expire. Each strike's Collided handler damages an allowed character and
 * plays the impact effect, while Destroyed only unhooks. OnCleanup destroys the pools and kills
 * the task if it still runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Skills.Mage
{
	/// <summary>
	/// Spawn lightning strikes around the current target or the player.
	/// </summary>
	[CreateAssetMenu( fileName = "New LightningStrike Rank", menuName = "PelroRa/Skills/Mage/Lightning Strike" )]
	public class LightningStrike : SkillInstance
	{
		[MinValue( 1 ), SerializeField]
		private int m_damage = 0;

		[MinValue( 0.0f ), SerializeField]
		private float m_spellDuration = 0.0f;

		[MinValue( 0.0f ), SerializeField]
		private float m_lightningSpawnRadius = 0.0f;

		[MinValue( 0.0f ), SerializeField]
		private float m_lightningSpawnHeight = 0.0f;

		[MinValue( 0.0f ), SerializeField]
		private float m_lightningSpawnInterval = 0.0f;

		[SerializeField]
		private GameObject m_lightningPrefab;

		[SerializeField]
		private GameObject m_lightningImpactPrefab;

		[SerializeField]
		private Vector3 m_lightningEffectOffset;

		private CombatController m_playerCombatController;
		private Character m_playerCharacter;
		/// <summary>
		/// Kept so OnCleanup can stop the spawning task.
		/// </summary>
		private TaskHandle m_spawnProjectileHandle;
		private CombatProjectile m_lightningProjectile;
		private CombatVisualEffect m_lightningImpact;

		public override bool CanBeAborted { get { return false; } }

		public override void OnCreate()
		{
			PlayerController playerController = PlayerController.GetInstance();

			m_playerCharacter = playerController.GetComponent<Character>();
			m_playerCombatController = playerController.GetComponent<CombatController>();
			m_lightningProjectile = CombatUtils.InstantiateProjectile( m_lightningPrefab );
			m_lightningImpact = CombatUtils.InstantiateVisualEffect( m_lightningImpactPrefab );
		}

		protected override void OnCleanup()
		{
			CombatUtils.DestroyVisualEffect( m_lightningImpact );
			CombatUtils.DestroyProjectile( m_lightningProjectile );

			if( m_spawnProjectileHandle != null && m_spawnProjectileHandle.IsRunning )
			{
				m_spawnProjectileHandle.Kill();
			}
		}

		public override void OnExecute()
		{
			if( m_lightningProjectile != null )
			{
				m_spawnProjectileHandle = TaskManager.StartTask( SpawnLightningStrikes() );
			}
		}

		public override SkillInstance Clone() { return Clone<LightningStrike>(); }

		public override bool CopyTo( SkillInstance destination )
		{
			LightningStrike target = destination as LightningStrike;
			if( target != null )
			{
				target.m_damage = m_damage;
				target.m_spellDuration = m_spellDuration;
				target.m_lightningSpawnRadius = m_lightningSpawnRadius;
				target.m_lightningSpawnHeight = m_lightningSpawnHeight;
				target.m_lightningSpawnInterval = m_lightningSpawnInterval;
				target.m_lightningPrefab = m_lightningPrefab;
				target.m_lightningImpactPrefab = m_lightningImpactPrefab;
				target.m_lightningEffectOffset = m_lightningEffectOffset;
				return true;
			}

			return false;
		}

		private IEnumerator SpawnLightningStrikes()
		{
			// The end time is fixed at start. Strikes keep spawning while time is below it, one
			// per interval, so 3 seconds at a 1 second interval gives about three strikes.
			float endTime = TimeManager.time + m_spellDuration;

			// Read once, so strikes keep falling at this spot even if the target moves.
			Vector3 position = m_playerCombatController.CurrentTarget != null ? m_playerCombatController.CurrentTarget.transform.position : m_playerCharacter.transform.position;
			while( TimeManager.time < endTime )
			{
				// Normalizing the circle point keeps only a direction; the distance comes from
				// Random.value × radius. For rand (0.3, 0.4), value 0.5 and radius 4, the offset
				// is (0.6, 0, 0.8) × 2 = (1.2, 0, 1.6).
				Vector2 rand = Random.insideUnitCircle;
				Vector3 offset = new Vector3( rand.x, 0.0f, rand.y );
				offset.Normalize();
				offset *= Random.value * m_lightningSpawnRadius;
				// Height is set after scaling, so every strike starts at the same height above the
				// centre.
				offset.y = m_lightningSpawnHeight;

				CreateLightningStrike( position + offset );

				yield return new WaitForSeconds( m_lightningSpawnInterval );
			}
			// Waiting here lets strikes that are still falling after the duration report their
			// hits before the skill expires.
			while( m_lightningProjectile.AnyActiveInstances )
			{
				yield return null;
			}

			Expire();

		}

		private void CreateLightningStrike( Vector3 position )
		{
			PooledProjectile projectile = m_lightningProjectile.SpawnAndFire( m_playerCharacter, position, Quaternion.identity );

			LightningStrikeProjectile strikeProjectile = projectile.GetComponent<LightningStrikeProjectile>();
			// Whichever of Collided or Destroyed comes first removes both handlers, so a pooled
			// projectile never carries stale subscriptions into its next use.
			strikeProjectile.Collided += HandleProjectileCollided;
			strikeProjectile.Destroyed += HandleProjectileDestroyed;
		}

		private void HandleProjectileCollided( LightningStrikeProjectile lightningProjectileIntance, Character character, Vector3 position )
		{
			// Unhooking on the first collision makes each strike deal damage at most once.
			lightningProjectileIntance.Collided -= HandleProjectileCollided;
			lightningProjectileIntance.Destroyed -= HandleProjectileDestroyed;

			// A null character means the trigger hit no valid target; the impact effect still
			// plays at the reported point.
			if( character!=null && RPGUtils.IsAllowedToDoDamage( m_playerCharacter, character ) )
			{
				DoDamageToCharacter( character );

				if( m_playerCombatController.CurrentTarget == null )
				{
					m_playerCombatController.CurrentTarget = character;
				}
			}

			if( m_lightningImpact != null )
			{
				m_lightningImpact.Play( position );
			}
		}
		private void HandleProjectileDestroyed( LightningStrikeProjectile lightningProjectileInstance )
		{
			lightningProjectileInstance.Collided -= HandleProjectileCollided;
			lightningProjectileInstance.Destroyed -= HandleProjectileDestroyed;
		}

		private void DoDamageToCharacter( Character character )
		{
			int finalDamage = 0;
			bool wasCriticalHit = false;
			RPGUtils.CalculateSkillDamage( character, m_playerCharacter, null, 0, ElementalDamage.Lightning, m_damage, out finalDamage, out wasCriticalHit );
			DamagePopupManager.ShowStandard( character.transform, finalDamage, wasCriticalHit );
		}
	}
}
