using UnityEngine;
namespace Beldavik.Skills.Ranger
{
	/*
	 * This skill has a percentage of
	 * apply a random action camera effect
	 * on the next shoot.
	*/
    [CreateAssetMenuAttribute(fileName = "New DeadlyShot Rank", menuName = "PelroRa/Skills/Ranger/Deadly Shot")]
    public class DeadlyShot : SkillInstance
    {
		#region Private fields
		/// <summary>
        /// The damage of the skill.
        /// </summary>
        [SerializeField, MinValue(1)]
        private int m_damage;

        /// <summary>
        /// The chance percentage of activate the action camera
        /// effect of the next shoot.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private int m_slowMotionChance;

        /// <summary>
        /// Prefab of the DeadlyShot visual effect.
        /// </summary>
        [SerializeField]
        private GameObject m_impactEffectPrefab;

        /// <summary>
        /// Prefab of the DeadlyShot attack.
        /// </summary>
        [SerializeField]
        private GameObject m_attackPrefab;

        /// <summary>
        /// Reference to the Player controller of this skill.
        /// </summary>
        private PlayerController m_playerController;

		/// <summary>
		/// Reference to the skill projectile controller.
		/// </summary>
		private SkillProjectileController m_projectileController;

        /// <summary>
        /// Reference to the character of this skill.
        /// </summary>
        private Character m_playerCharacter;

        /// <summary>
        /// Reference to the combat controller of this skill.
        /// </summary>
        private CombatController m_playerCombatController;

        /// <summary>
        /// Reference to the impact visual effect that the skill that will create.
        /// </summary>
        private CombatVisualEffect m_impactEffect;

        /// <summary>
        /// Reference to the skill projectile.
        /// </summary>
        private CombatProjectile m_skillProjectile;
        #endregion
        #region Inherited methods
        #region Inherited properties
        public override bool CanBeAborted
        {
            get { return false; }
        }
        #endregion

        public override void OnCreate()
        {
            m_playerController = PlayerController.GetInstance();
            m_playerCharacter = m_playerController.GetComponent<Character>();
            m_playerCombatController = m_playerController.GetComponent<CombatController>();

            m_impactEffect = CombatUtils.InstantiateVisualEffect(m_impactEffectPrefab);
            m_skillProjectile = CombatUtils.InstantiateProjectile(m_attackPrefab);
        }

        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_impactEffect);
            CombatUtils.DestroyProjectile(m_skillProjectile);
        }

        public override void OnAnimationStart()
        {
            // The override and event subscription live only for the animation; OnAnimationEnd
            // undoes both.
            m_playerController.CurrentClass.overrideProjectile = m_skillProjectile;
            m_playerController.ProjectileFired += HandleProjectileFiredEvent;
        }

        public override void OnAnimationEnd()
        {
            m_playerController.CurrentClass.overrideProjectile = null;
            m_playerController.ProjectileFired -= HandleProjectileFiredEvent;
        }

        protected override void OnExpired()
        {
            m_projectileController = null;
        }

		#endregion
		#region Public methods
		public override SkillInstance Clone()
        {
            return Clone<DeadlyShot>();
        }

		public override bool CopyTo(SkillInstance destination)
		{
			DeadlyShot destinationSkill = destination as DeadlyShot;

			if (destinationSkill != null)
			{
				destinationSkill.m_damage = m_damage;
				destinationSkill.m_slowMotionChance = m_slowMotionChance;
				destinationSkill.m_impactEffectPrefab = m_impactEffectPrefab;
				destinationSkill.m_attackPrefab = m_attackPrefab;

				return true;
			}

			return false;
		}
		#endregion
		#region Event methods
		/*
		 * Event fired when the projectile was created.
		 */
		private void HandleProjectileFiredEvent(GameObject projectile)
		{
			// Both components are looked up on the same fired object; a missing
			// DeadlyShotProjectile only skips the slow-motion roll.
			DeadlyShotProjectile deadlyShotProjectile = projectile.GetComponent<DeadlyShotProjectile>();
			m_projectileController = projectile.GetComponent<SkillProjectileController>();
			if (m_projectileController != null)
			{
				m_projectileController.Collided += HandleProjectileCollisionEvent;
				m_projectileController.Expired += HandleProjectileDestroyed;
				if (deadlyShotProjectile != null)
				{
					// The chance is set before OnFired, which rolls against it.
					deadlyShotProjectile.SlowMotionChance = m_slowMotionChance;
					deadlyShotProjectile.OnFired();
				}
				else
				{
					Debug.LogError("Projectile fired by DeadlyShot skill needs a DeadlyShotProjectile component");
				}
			}
			else
			{
				Debug.LogError("Projectile fired by DeadlyShot skill needs a SkillProjectileController component");
				// Only a missing SkillProjectileController expires the skill right away, since no
				// hit or expiry event could end it.
				Expire();
			}
		}
		/*
         * Event fired when the projectile created has hit
         * with some collider.
         */
		private void HandleProjectileCollisionEvent(SkillProjectileController sender, GameObject other)
		{
			// The controller can already be null after the skill expired, so unsubscribing is
			// guarded.
			if (m_projectileController != null)
			{
				m_projectileController.Collided -= HandleProjectileCollisionEvent;
				m_projectileController.Expired -= HandleProjectileDestroyed;
			}

			Character otherCharacter = other.GetComponent<Character>();

			if (otherCharacter != null && RPGUtils.IsAllowedToDoDamage(m_playerCharacter, otherCharacter))
			{
				// The impact plays at the projectile's position, and only on damageable
				// characters.
				if (m_impactEffect != null && m_projectileController != null)
				{
					m_impactEffect.Play(m_projectileController.transform.position);
				}
				DoDamageToCharacter(otherCharacter);

				// Automatically set hit target to current target.
				if (m_playerCombatController.CurrentTarget == null)
				{
					m_playerCombatController.CurrentTarget = otherCharacter;
				}
			}
			// Any collision expires the skill, whether or not a character was damaged.
			Expire();
		}

		/*
         * Event fired when the projectile created has destroyed.
         */
		private void HandleProjectileDestroyed(SkillProjectileController sender)
		{
			if (m_projectileController != null)
			{
				m_projectileController.Collided -= HandleProjectileCollisionEvent;
				m_projectileController.Expired -= HandleProjectileDestroyed;
			}
			Expire();
		}
		#endregion

		#region Private methods

		private void DoDamageToCharacter(Character enemyCharacter)
		{
			int damage = 0;
			bool isDamageCritical = false;

			RPGUtils.CalculateSkillDamage(enemyCharacter, m_playerCharacter, AttackType.Magical, m_damage, null, 0, out damage, out isDamageCritical);

			DamagePopupManager.ShowStandard(enemyCharacter.transform, damage, isDamageCritical);
		}
		#endregion
	}
}
