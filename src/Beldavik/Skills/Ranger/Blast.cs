using System.Collections.Generic;
using UnityEngine;
namespace Beldavik.Skills.Ranger
{
    /*
     * The blast skill, will slow down the speed of the
     * enemy from Hit and the surroundings.
     */
    [CreateAssetMenuAttribute(fileName = "New Blast Rank", menuName = "PelroRa/Skills/Ranger/Blast")]
    public class Blast : SkillInstance
    {
        #region Private fields
        /// <summary>
        /// The damage of the skill.
        /// </summary>
        [SerializeField, MinValue(1)]
        private int m_damage;

        /// <summary>
        /// The duration of the slow down effect.
        /// </summary>
        [SerializeField, MinValue(0f)]
        private float m_slowDownDuration;

        /// <summary>
        /// The slow down percantage effect.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private int m_slowDownPercentage;

        /// <summary>
        /// The chance percentage of apply the slow down effect.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private int m_chanceToSlowDown;

        /// <summary>
        /// Radius of the area of effect in meters.
        /// </summary>
        [SerializeField, MinValue(0f)]
        private float m_areaOfEffect;

        /// <summary>
        /// Layer mask that will determine what we can hit.
        /// </summary>
        [SerializeField]
        private LayerMask m_areaOfEffectMask;

        /// <summary>
        /// Prefab of the Blast visual effect.
        /// </summary>
        [SerializeField]
        private GameObject m_impactEffectPrefab;

        /// <summary>
        /// Prefab of the Blast attack.
        /// </summary>
        [SerializeField]
        private GameObject m_attackPrefab;

        /// <summary>
        /// Reference to the Player controller of this skill.
        /// </summary>
        private PlayerController m_playerController;

        /// <summary>
        /// Reference to the character of this skill.
        /// </summary>
        private Character m_playerCharacter;

        /// <summary>
        /// Reference to the combat controller of this skill.
        /// </summary>
        private CombatController m_playerCombatController;

        /// <summary>
        /// Reference to the skill projectile controller.
        /// </summary>
        private SkillBulletController m_projectileStatus;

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
            // Swaps the class projectile for this skill's projectile only while the animation
            // plays; OnAnimationEnd restores null.
            m_playerController.CurrentClass.overrideProjectile = m_skillProjectile;
            // Subscribes for the animation span, so only projectiles fired during it are handled.
            m_playerController.ProjectileFired += HandleProjectileFiredEvent;
        }

        public override void OnAnimationEnd()
        {
            m_playerController.CurrentClass.overrideProjectile = null;
            m_playerController.ProjectileFired -= HandleProjectileFiredEvent;
        }

        protected override void OnExpired()
        {
            // Drops the bullet reference when the skill expires so a later cast starts from a
            // clean state.
            m_projectileStatus = null;
        }

        public override SkillInstance Clone()
        {
            return Clone<Blast>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            Blast destinationSkill = destination as Blast;

            if (destinationSkill != null)
            {
                destinationSkill.m_damage = m_damage;
                destinationSkill.m_slowDownDuration = m_slowDownDuration;
                destinationSkill.m_chanceToSlowDown = m_chanceToSlowDown;
                destinationSkill.m_slowDownPercentage = m_slowDownPercentage;
                destinationSkill.m_areaOfEffect = m_areaOfEffect;
                destinationSkill.m_areaOfEffectMask = m_areaOfEffectMask;
                destinationSkill.m_impactEffectPrefab = m_impactEffectPrefab;
                destinationSkill.m_attackPrefab = m_attackPrefab;

                return true;
            }

            return false;
        }
        #endregion
        #region Private methods

        /*
         * Event fired when the projectile was created.
         */
        private void HandleProjectileFiredEvent(GameObject projectile)
        {
            // The fired projectile must carry SkillBulletController; otherwise the skill logs an
            // error and expires with no effect.
            m_projectileStatus = projectile.GetComponent<SkillBulletController>();

            if (m_projectileStatus != null)
            {
                m_projectileStatus.Collided += HandleProjectileCollisionEvent;
                m_projectileStatus.Destroyed += HandleProjectileDestroyed;

                // Handlers are attached before OnFired so events raised during firing are not
                // missed.
                m_projectileStatus.OnFired();
            }
            else
            {
                Debug.LogError("Projectile fired by Blast skill needs a ProjectileStatus component");
                Expire();
            }
        }

        /*
         * Event fired when the projectile created has hit
         * with some collider.
         */
        private void HandleProjectileCollisionEvent(SkillBulletController sender, SkillBulletController.HitInfo hit)
        {
            // Unsubscribing first keeps this handler and the destroy handler from both running for
            // one projectile.
            m_projectileStatus.Collided -= HandleProjectileCollisionEvent;
            m_projectileStatus.Destroyed -= HandleProjectileDestroyed;

            // Only a direct hit on an object with a Character applies area damage; other hits
            // still play the impact and expire.
            Character otherCharacter = hit.gameObject.GetComponent<Character>();

            if (otherCharacter != null && RPGUtils.IsAllowedToDoDamage(m_playerCharacter, otherCharacter))
            {
                DoDamageToCharacter(otherCharacter);
                ApplySlowDownEffect(otherCharacter);

                // Automatically set hit target to current target.
                if (m_playerCombatController.CurrentTarget == null)
                {
                    m_playerCombatController.CurrentTarget = otherCharacter;
                }

                // Check If hit other enemies, asking for all colliders.
                Collider[] colliders = Physics.OverlapSphere(hit.point, m_areaOfEffect, m_areaOfEffectMask.value);

                HashSet<Character> damagedCharacters = new HashSet<Character>();

                //loop through every collider hit
                foreach (Collider col in colliders)
                {
                    //get the character from the hitbox we just hit
                    CharacterHitbox hitbox = col.GetComponent<CharacterHitbox>();
                    if (hitbox == null)
                    {
                        continue;
                    }
                    Character anyCharacterHit = hitbox.Character;
                    // The directly hit character is skipped here since it was already damaged
                    // above; others with several hitboxes in range are hit only once.
                    if (anyCharacterHit == null || anyCharacterHit == otherCharacter || !RPGUtils.IsAllowedToDoDamage(m_playerCharacter, anyCharacterHit) || !damagedCharacters.Add(anyCharacterHit))
                    {
                        continue;
                    }
                    DoDamageToCharacter(anyCharacterHit);
                    ApplySlowDownEffect(anyCharacterHit);
                }
            }


            // Play impact at hit position.
            if (m_impactEffect != null)
            {
                // The impact effect and camera shake happen on every collision, even when no
                // character is damaged.
                m_impactEffect.Play(hit.point);
            }
            Camera.main.SendMessage("OnCameraShake", "GroundShake");
            Expire();
        }

        /*
         * Event fired when the projectile is destroyed.
         */
        private void HandleProjectileDestroyed(SkillBulletController sender)
        {
            // A projectile destroyed without colliding expires the skill with no damage.
            m_projectileStatus.Collided -= HandleProjectileCollisionEvent;
            m_projectileStatus.Destroyed -= HandleProjectileDestroyed;
            Expire();
        }

        private void DoDamageToCharacter(Character enemyCharacter)
        {
            int damage = 0;
            bool isDamageCritical = false;

            // Damage is magical with no elemental part.
            RPGUtils.CalculateSkillDamage(enemyCharacter, m_playerCharacter, AttackType.Magical, m_damage, null, 0, out damage, out isDamageCritical);

            DamagePopupManager.ShowStandard(enemyCharacter.transform, damage, isDamageCritical);
        }

        private void ApplySlowDownEffect(Character enemyCharacter)
        {
            //check for chance to apply slowdown
            int chanceToApply = Random.Range(0, 100);
            // With m_chanceToSlowDown 25, rolls 0 to 24 pass; there is no resistance roll and an
            // active slow can be reapplied.
            if (chanceToApply < m_chanceToSlowDown)
            {
                SlowDownStatus status = enemyCharacter.GetOrAddComponent<SlowDownStatus>();
                status.OnApplyEffect(m_playerCharacter, m_slowDownDuration, m_slowDownPercentage);
            }
        }
        #endregion
    }
}
