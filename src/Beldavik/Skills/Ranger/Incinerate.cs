/*
 * Replaces the player's next shot with a bullet whose single collision event reports every hit at
 * once, and deals magical damage along those hits. OnCreate caches the player's components and
 * builds the impact effect and bullet from the prefabs. The animation callbacks swap the bullet in
 * and listen for its fire event. Once it is fired, the handler attaches to CollidedAll and
 * Destroyed and calls OnFired on the bullet. The hit handler walks the hits in order, plays an
 * effect and damages each Character until one hit has none. Either event ends the skill through
 * Expire, and OnExpired drops the bullet reference.
 */
using UnityEngine;

namespace Beldavik.Skills.Ranger
{
    [CreateAssetMenu(fileName = "New Incinerate Rank", menuName = "Nimbus Works/Skills/Ranger/Incinerate")]
    public class Incinerate : SkillInstance
    {
        /// <summary>
        /// Magical damage applied to each damaged character; the inspector keeps it at 1 or more.
        /// </summary>
        [SerializeField, MinValue(1)]
        private int m_damage;

        [SerializeField]
        private GameObject m_impactEffectPrefab;
        [SerializeField]
        private GameObject m_attackPrefab;

        private PlayerController m_playerController;
        private Character m_playerCharacter;
        private CombatController m_playerCombatController;
        /// <summary>
        /// Set in HandleProjectileFiredEvent and cleared in OnExpired; both bullet handlers
        /// dereference it without a null check.
        /// </summary>
        private SkillBulletController m_projectileStatus;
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
            // Until OnAnimationEnd clears it, the player's current class fires this skill's
            // bullet.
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
            m_projectileStatus = null;
        }

        public override SkillInstance Clone()
        {
            return Clone<Incinerate>();
        }

        /// <summary>
        /// Copies only the inspector values and returns false without copying when destination is
        /// not an Incinerate.
        /// </summary>
        public override bool CopyTo(SkillInstance destination)
        {
            Incinerate destinationSkill = destination as Incinerate;
            if (destinationSkill != null)
            {
                destinationSkill.m_damage = m_damage;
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
                // The handlers are attached before OnFired is called, so they are in place when it
                // runs.
                m_projectileStatus.CollidedAll += HandleProjectileCollisionEvent;
                m_projectileStatus.Destroyed += HandleProjectileDestroyed;
                m_projectileStatus.OnFired();
            }
            else
            {
                Debug.LogError("Projectile fired by Blast skill needs a ProjectileStatus component");
                Expire();
            }
        }

        private void HandleProjectileCollisionEvent(SkillBulletController sender, SkillBulletController.HitInfo[] hits)
        {
            // Detaching both handlers first means a later Destroyed event from the same bullet
            // cannot call Expire again.
            m_projectileStatus.CollidedAll -= HandleProjectileCollisionEvent;
            m_projectileStatus.Destroyed -= HandleProjectileDestroyed;

            // Hits are handled in array order. The first hit without a Character plays its impact
            // effect and then stops the loop. E.g. with hits [enemy A, wall, enemy B], A is
            // damaged, the wall shows an effect, and B gets neither.
            for (int i = 0; i < hits.Length; ++i)
            {
                // Impact visual effect
                if (m_impactEffect != null)
                {
                    m_impactEffect.Play(hits[i].point);
                }

                // Enemy damage
                Character enemyCharacter = hits[i].gameObject.GetComponent<Character>();
                if (enemyCharacter != null)
                {
                    if (RPGUtils.IsAllowedToDoDamage(m_playerCharacter, enemyCharacter))
                    {
                        DoDamageToCharacter(enemyCharacter);

                        // Only fills an empty target slot, so an existing target is kept.
                        if (m_playerCombatController.CurrentTarget == null)
                        {
                            m_playerCombatController.CurrentTarget = enemyCharacter;
                        }
                    }
                }
                else
                {
                    // Despite multicast, only the targeted enemy should receive damage
                    break;
                }
            }

            // Every collision ends the skill, including one with an empty hits array.
            Expire();
        }

        private void HandleProjectileDestroyed(SkillBulletController sender)
        {
            m_projectileStatus.CollidedAll -= HandleProjectileCollisionEvent;
            m_projectileStatus.Destroyed -= HandleProjectileDestroyed;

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
    }
}
