/*
 * Replaces the player's next shot with a bullet that deals magical damage to the first thing it
 * hits and may stun it. OnCreate caches the player's components and builds a fallback stun effect,
 * the impact effect and the bullet. The animation callbacks swap the bullet in and listen for its
 * fire event. Once it is fired, the handler attaches to Collided and Destroyed and calls OnFired
 * on the bullet. On a hit, a permitted Character is damaged, rolled for stun and possibly made the
 * player's target, and the impact effect plays at the hit point. Either event ends the skill, and
 * OnExpired drops the bullet reference.
 */
using UnityEngine;

namespace Beldavik.Skills.Ranger
{
    [CreateAssetMenu(fileName = "New PrecisionShot Rank", menuName = "Nimbus Works/Skills/Ranger/Precision Shot")]
    public class PrecisionShot : SkillInstance
    {
        /// <summary>
        /// Magical damage for the hit; the inspector keeps it at 1 or more.
        /// </summary>
        [SerializeField, MinValue(1)]
        private int m_damage;
        [SerializeField, MinValue(0)]
        private float m_stunDuration;
        /// <summary>
        /// Stun probability in percent, tested against a 0–99 roll in ApplyStunEffect.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private int m_chanceToStun;
        [SerializeField, Tooltip("This is the effect used if the target doesn't have an OverrideSkillEffects component.")]
        private GameObject m_fallbackStunEffectPrefab;

        [SerializeField]
        private GameObject m_impactEffectPrefab;
        [SerializeField]
        private GameObject m_attackPrefab;

        private PlayerController m_playerController;
        /// <summary>
        /// Set in HandleProjectileFiredEvent and cleared in OnExpired; both bullet handlers
        /// dereference it without a null check.
        /// </summary>
        private SkillBulletController m_projectileStatus;
        private Character m_playerCharacter;
        private CombatController m_playerCombatController;
        private CombatVisualEffect m_fallbackStunEffect;
        private CombatVisualEffect m_impactEffect;
        private CombatProjectile m_skillProjectile;


        public override bool CanBeAborted
        {
            get
            {
                return false;
            }
        }

        public override void OnCreate()
        {
            m_playerController = PlayerController.GetInstance();
            m_playerCharacter = m_playerController.GetComponent<Character>();
            m_playerCombatController = m_playerController.GetComponent<CombatController>();
            // Built once and shared by every target that has no character-specific stun effect.
            m_fallbackStunEffect = CombatUtils.InstantiateVisualEffect(m_fallbackStunEffectPrefab);
            m_impactEffect = CombatUtils.InstantiateVisualEffect(m_impactEffectPrefab);
            m_skillProjectile = CombatUtils.InstantiateProjectile(m_attackPrefab);
        }

        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_fallbackStunEffect);
            CombatUtils.DestroyVisualEffect(m_impactEffect);
            CombatUtils.DestroyProjectile(m_skillProjectile);
        }

        public override void OnAnimationStart()
        {
            // Until OnAnimationEnd clears it, the player's current class fires this skill's
            // bullet.
            m_playerController.CurrentClass.overrideProjectile = m_skillProjectile;
            // Subscribed only during the animation, so only a bullet fired inside that window is
            // tracked.
            m_playerController.ProjectileFired += HandleProjectileFiredEvent;
        }

        public override void OnAnimationEnd()
        {
            m_playerController.CurrentClass.overrideProjectile = null;
            m_playerController.ProjectileFired -= HandleProjectileFiredEvent;
        }

        protected override void OnExpired()
        {
            m_projectileStatus = null;
        }

        public override SkillInstance Clone()
        {
            return Clone<PrecisionShot>();
        }

        /// <summary>
        /// Copies only the inspector values and returns false without copying when destination is
        /// not a PrecisionShot.
        /// </summary>
        public override bool CopyTo(SkillInstance destination)
        {
            PrecisionShot destinationSkill = destination as PrecisionShot;
            if (destinationSkill != null)
            {
                destinationSkill.m_damage = m_damage;
                destinationSkill.m_stunDuration = m_stunDuration;
                destinationSkill.m_chanceToStun = m_chanceToStun;
                destinationSkill.m_fallbackStunEffectPrefab = m_fallbackStunEffectPrefab;
                destinationSkill.m_impactEffectPrefab = m_impactEffectPrefab;
                destinationSkill.m_attackPrefab = m_attackPrefab;
                return true;
            }
            return false;
        }

        private void HandleProjectileFiredEvent(GameObject projectile)
        {
            m_projectileStatus = projectile.GetComponent<SkillBulletController>();
            if (m_projectileStatus != null)
            {
                m_projectileStatus.Collided += HandleProjectileCollisionEvent;
                m_projectileStatus.Destroyed += HandleProjectileDestroyed;
                // The handlers are attached before OnFired is called, so they are in place when it
                // runs.
                m_projectileStatus.OnFired();
            }
            else
            {
                Debug.LogError("Projectile fired by PrecisionShot skill needs a ProjectileStatus component");
                Expire();
            }
        }

        private void HandleProjectileCollisionEvent(SkillBulletController sender, SkillBulletController.HitInfo hit)
        {
            // Detaching both handlers first means a later Destroyed event from the same bullet
            // cannot call Expire again.
            m_projectileStatus.Collided -= HandleProjectileCollisionEvent;
            m_projectileStatus.Destroyed -= HandleProjectileDestroyed;

            // Hits on objects without a Character skip damage, stun and targeting, but still show
            // the impact effect.
            Character enemyCharacter = hit.gameObject.GetComponent<Character>();
            if (enemyCharacter != null)
            {
                if (RPGUtils.IsAllowedToDoDamage(m_playerCharacter, enemyCharacter))
                {
                    DoDamageToCharacter(enemyCharacter);
                    // Stun is rolled only after damage, and only for a permitted target.
                    ApplyStunEffect(enemyCharacter);

                    // Only fills an empty target slot, so an enemy the player already targets is
                    // kept.
                    if (m_playerCombatController.CurrentTarget == null)
                    {
                        m_playerCombatController.CurrentTarget = enemyCharacter;
                    }
                }
            }

            if (m_impactEffect != null)
            {
                // Plays at the reported hit point rather than at the character's transform.
                m_impactEffect.Play(hit.point);
            }

            // Every collision ends the skill, whatever it hit.
            Expire();
        }

        private void HandleProjectileDestroyed(SkillBulletController sender)
        {
            m_projectileStatus.Collided -= HandleProjectileCollisionEvent;
            m_projectileStatus.Destroyed -= HandleProjectileDestroyed;

            // A bullet destroyed without a hit still ends the skill.
            Expire();
        }

        private void DoDamageToCharacter(Character enemyCharacter)
        {
            int totalDamage; bool criticalAttack;
            // Damage travels in the attack-type pair as Magical, m_damage; the element pair is
            // null and 0.
            RPGUtils.CalculateSkillDamage(enemyCharacter, m_playerCharacter,
                AttackType.Magical, m_damage, null, 0,
                out totalDamage, out criticalAttack);
            DamagePopupManager.ShowStandard(enemyCharacter.transform, totalDamage, criticalAttack);
        }

        private void ApplyStunEffect(Character enemyCharacter)
        {
            // Both rolls fall in 0–99. With m_chanceToStun 40, rolls 0–39 pass (40%). With
            // StunResistance 70, rolls 71–99 pass (29%). A resistance of 99 or more prevents
            // stunning, and a chance of 0 never stuns.
            int chance = Random.Range(0, 100);
            int resistance = Random.Range(0, 100);
            if (chance < m_chanceToStun && resistance > enemyCharacter.Stats.StunResistance)
            {
                OverrideSkillEffects overrideSkillEffects = enemyCharacter.GetComponent<OverrideSkillEffects>();
                // Two cases fall back to m_fallbackStunEffect: no OverrideSkillEffects component,
                // or one whose PrecisionShotStunEffect is null.
                CombatVisualEffect characterSpecificStunEffect = overrideSkillEffects != null ? overrideSkillEffects.PrecisionShotStunEffect : null;
                CombatVisualEffect stunEffect = characterSpecificStunEffect != null ? characterSpecificStunEffect : m_fallbackStunEffect;

                StunStatus stunStatus = enemyCharacter.GetOrAddComponent<StunStatus>();
                // The player is passed as the stun's source, with the chosen effect and the
                // configured duration.
                stunStatus.OnApplyEffect(m_playerCharacter, stunEffect, m_stunDuration);
            }
        }
    }
}
