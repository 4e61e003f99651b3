/*
 * Rains meteors around one point for a set time and may burn the characters they hit. OnExecute
 * starts SpawnMeteors as a task. That task fixes the centre on the current target or the player,
 * fires a pooled meteor at a random spot every interval until the duration ends, waits for all
 * meteors to finish and calls Expire. A meteor's first collision decides its effect: an allowed
 * character gets fire damage, a burn roll and the disintegrate effect, another character gets only
 * the disintegrate effect, and anything else gets the impact effect.
 */
using System.Collections;
using UnityEngine;

namespace Beldavik.Skills.Mage
{
	/// <summary>
	/// Spawn meteors around the current target or the player.
	/// </summary>
	[CreateAssetMenu( fileName = "New SkyOnFire Rank", menuName = "PelroRa/Skills/Mage/Sky On Fire" )]
	public class SkyOnFire : SkillInstance
	{
		[MinValue( 0 ), SerializeField]
		private int m_damage = 0;

		/// <summary>
		/// Passed to BurnStatus together with m_burnDuration when a burn roll succeeds.
		/// </summary>
		[MinValue( 0 ), SerializeField]
		private int m_burnDamagePerSecond = 0;

		[MinValue( 0.0f ), SerializeField]
		private float m_burnDuration = 0;

		/// <summary>
		/// Percent chance per hit, compared with a 0 to 99 roll.
		/// </summary>
		[Range( 0, 100 ), SerializeField]
		private int m_chanceToBurn = 0;

		[MinValue( 0.0f ), SerializeField]
		private float m_spellDuration = 0.0f;

		[MinValue( 0.0f ), SerializeField]
		private float m_meteorSpawnRadius = 0.0f;

		[MinValue( 0.0f ), SerializeField]
		private float m_meteorSpawnHeight = 0.0f;

		[MinValue( 0.0f ), SerializeField]
		private float m_meteorSpawnInterval = 0.0f;

		[SerializeField]
		private GameObject m_meteorPrefab;

		[SerializeField, Tooltip( "This is the effect used if the target doesn't have an OverrideSkillEffects component." )]
		private GameObject m_fallbackBurnEffectPrefab;

		[SerializeField]
		private GameObject m_meteorImpactEffectPrefab;

		[SerializeField]
		private GameObject m_meteorDisintegrateEffectPrefab;

		private CombatController m_playerCombatController;

		private Character m_playerCharacter;
		/// <summary>
		/// Kept so OnCleanup can stop the spawning task.
		/// </summary>
		private TaskHandle m_spawnMeteorsHandle;
		private CombatVisualEffect m_fallbackBurnEffect;
		private CombatVisualEffect m_meteorImpactEffect;
		private CombatVisualEffect m_meteorDisintegrateEffect;
		private CombatProjectile m_meteorProjectile;

		public override bool CanBeAborted { get { return false; } }

		public override void OnCreate()
		{
			PlayerController playerController = PlayerController.GetInstance();

			m_playerCharacter = playerController.GetComponent<Character>();
			m_playerCombatController = playerController.GetComponent<CombatController>();
			m_fallbackBurnEffect = CombatUtils.InstantiateVisualEffect( m_fallbackBurnEffectPrefab );
			m_meteorImpactEffect = CombatUtils.InstantiateVisualEffect( m_meteorImpactEffectPrefab );
			m_meteorDisintegrateEffect = CombatUtils.InstantiateVisualEffect( m_meteorDisintegrateEffectPrefab );
			m_meteorProjectile = CombatUtils.InstantiateProjectile( m_meteorPrefab );
		}

		protected override void OnCleanup()
		{
			CombatUtils.DestroyVisualEffect( m_fallbackBurnEffect );
			CombatUtils.DestroyVisualEffect( m_meteorImpactEffect );
			CombatUtils.DestroyVisualEffect( m_meteorDisintegrateEffect );

			CombatUtils.DestroyProjectile( m_meteorProjectile );

			if( m_spawnMeteorsHandle != null && m_spawnMeteorsHandle.IsRunning )
			{
				m_spawnMeteorsHandle.Kill();
			}
		}

		public override void OnExecute()
		{
			if( m_meteorProjectile != null )
			{
				m_spawnMeteorsHandle = TaskManager.StartTask( SpawnMeteors() );
			}
		}

		public override SkillInstance Clone() { return Clone<SkyOnFire>(); }

		public override bool CopyTo( SkillInstance destination )
		{
			SkyOnFire target = destination as SkyOnFire;
			if( target != null )
			{
				target.m_damage = m_damage;
				target.m_burnDamagePerSecond = m_burnDamagePerSecond;
				target.m_burnDuration = m_burnDuration;
				target.m_chanceToBurn = m_chanceToBurn;
				target.m_spellDuration = m_spellDuration;
				target.m_meteorSpawnRadius = m_meteorSpawnRadius;
				target.m_meteorSpawnHeight = m_meteorSpawnHeight;
				target.m_meteorSpawnInterval = m_meteorSpawnInterval;
				target.m_meteorPrefab = m_meteorPrefab;
				target.m_fallbackBurnEffectPrefab = m_fallbackBurnEffectPrefab;
				target.m_meteorImpactEffectPrefab = m_meteorImpactEffectPrefab;
				target.m_meteorDisintegrateEffectPrefab = m_meteorDisintegrateEffectPrefab;
				return true;
			}

			return false;
		}

		private IEnumerator SpawnMeteors()
		{
			// The end time is fixed at start; meteors spawn while time is below it, one per
			// interval.
			float endTime = TimeManager.time + m_spellDuration;

			// Read once, so meteors keep falling here even if the target moves.
			Vector3 position = m_playerCombatController.CurrentTarget != null ? m_playerCombatController.CurrentTarget.transform.position : m_playerCharacter.transform.position;
			while( TimeManager.time < endTime )
			{
				// Both components lie between -1 and 1, so meteors land on every side of the
				// centre, within a circle of radius m_meteorSpawnRadius.
				Vector3 offset = new Vector3( Random.Range( -1.0f, 1.0f ), 0.0f, Random.Range( -1.0f, 1.0f ) );
				// Both rolls can be exactly 0; then normalizing is skipped and the meteor falls
				// straight above the centre. For offset (0.5, 0, -0.5), value 0.4 and radius 10,
				// the normalized (0.707, 0, -0.707) becomes about (2.83, 0, -2.83).
				if( offset != Vector3.zero )
				{
					offset.Normalize();
				}
				offset *= Random.value * m_meteorSpawnRadius;
				// Height is set after scaling, so every meteor starts at the same height.
				offset.y = m_meteorSpawnHeight;

				CreateMeteor( position + offset );

				yield return new WaitForSeconds( m_meteorSpawnInterval );
			}
			// Meteors still falling after the duration can report their hits before the skill
			// expires.
			while( m_meteorProjectile.AnyActiveInstances )
			{
				yield return null;
			}

			Expire();
		}

		private void CreateMeteor( Vector3 position )
		{
			PooledProjectile poolProjectile = m_meteorProjectile.SpawnAndFire( m_playerCharacter, position, Quaternion.identity );

			SkillProjectileController meteorController = poolProjectile.GetComponent<SkillProjectileController>();
			// Each handler removes both subscriptions, so a pooled meteor that is reused later
			// does not call back into this skill twice.
			meteorController.Collided += HandleMeteorCollided;
			meteorController.Expired += HandleMeteorExpired;
		}

		private void HandleMeteorCollided( SkillProjectileController meteor, GameObject other )
		{
			// Unhooking first makes each meteor act on one collision only, and stops
			// HandleMeteorExpired from also playing the disintegrate effect.
			meteor.Collided -= HandleMeteorCollided;
			meteor.Expired -= HandleMeteorExpired;

			// The Character must sit on the collided object itself; one on a parent is not found.
			Character enemyCharacter = other.GetComponent<Character>();
            if ( enemyCharacter != null && RPGUtils.IsAllowedToDoDamage( m_playerCharacter, enemyCharacter ) )
			{
				DoDamageToCharacter( enemyCharacter );
				ApplyBurningEffect( enemyCharacter );

				if( m_playerCombatController.CurrentTarget == null )
				{
					m_playerCombatController.CurrentTarget = enemyCharacter;
				}
				
				if( m_meteorDisintegrateEffect != null )
				{
					m_meteorDisintegrateEffect.Play( meteor.transform.position );
				}
			}
			// A character that may not be damaged
			else if ( enemyCharacter != null )
			{
				if( m_meteorDisintegrateEffect != null )
				{
					m_meteorDisintegrateEffect.Play( meteor.transform.position );
				}
			}
			// Anything else, such as the ground
			else if ( m_meteorImpactEffect != null )
			{
				m_meteorImpactEffect.Play( meteor.transform.position );
			}
		}

		/// <summary>
		/// Reached only for meteors that expire without a collision, since a collision unhooks this
		/// handler.
		/// </summary>
		private void HandleMeteorExpired( SkillProjectileController meteor )
		{
			if( m_meteorDisintegrateEffect != null )
			{
				m_meteorDisintegrateEffect.Play( meteor.transform.position );
			}

			meteor.Collided -= HandleMeteorCollided;
			meteor.Expired -= HandleMeteorExpired;
		}

		private void DoDamageToCharacter( Character enemyCharacter )
		{
			int finalDamage = 0;
			bool wasCriticalHit = false;
			RPGUtils.CalculateSkillDamage( enemyCharacter, m_playerCharacter, null, 0, ElementalDamage.Fire, m_damage, out finalDamage, out wasCriticalHit );
			DamagePopupManager.ShowStandard( enemyCharacter.transform, finalDamage, wasCriticalHit );
		}

		private void ApplyBurningEffect( Character enemyCharacter )
		{
			// A burn needs a first roll under m_chanceToBurn and a second roll above
			// FireResistance. With chance 25 and resistance 50, the rolls must be 0 to 24 and 51
			// to 99, about 0.25 × 0.49 ≈ 12 percent of hits.
			int randomChance = Random.Range( 0, 100 );
			int elementalResist = Random.Range( 0, 100 );

			if( randomChance < m_chanceToBurn && elementalResist > enemyCharacter.Stats.FireResistance )
			{
				OverrideSkillEffects skillEffects = enemyCharacter.GetComponent<OverrideSkillEffects>();
				// A target's own OverrideSkillEffects effect is used when it has one; otherwise
				// the shared fallback burn effect is used.
				CombatVisualEffect effectOverride = skillEffects != null ? skillEffects.SkyOnFireStunEffect : null;
				CombatVisualEffect burningEffect = effectOverride != null ? effectOverride : m_fallbackBurnEffect;

				// Unlike the ice freeze, there is no active check here, so each successful roll
				// calls OnApplyEffect again.
				BurnStatus burnStatus = enemyCharacter.GetOrAddComponent<BurnStatus>();
				burnStatus.OnApplyEffect( enemyCharacter, m_playerCharacter, m_burnDamagePerSecond, m_burnDuration, burningEffect );
			}
		}
	}
}
