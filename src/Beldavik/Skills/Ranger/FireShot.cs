/*
 * Turns the player's next shot into a projectile that deals fire damage on impact. OnCreate caches
 * the player's components and builds the impact effect and projectile from the prefabs.
 * OnAnimationStart swaps that projectile in and listens for the fire event, and OnAnimationEnd
 * undoes both. When the fired object reports a collision, a permitted Character target takes fire
 * damage, the effect plays and the camera shakes. A collision or the projectile's own expiry both
 * end the skill through Expire, and OnCleanup destroys the instances made in OnCreate.
 */
using UnityEngine;

namespace Beldavik.Skills.Ranger
{
    [CreateAssetMenu(fileName = "New FireShot Rank", menuName = "Nimbus Works/Skills/Ranger/Fire Shot")]
    public class FireShot : SkillInstance
    {
        /// <summary>
        /// Flat damage passed to the damage calculation as the fire-element amount; the inspector
        /// keeps it at zero or above.
        /// </summary>
        [SerializeField, MinValue(0)]
        private int m_damage;

        [SerializeField]
        private GameObject m_impactEffectPrefab;
        [SerializeField]
        private GameObject m_attackPrefab;

        private PlayerController m_playerController;
        private Character m_playerCharacter;
        private CombatController m_playerCombatController;
        /// <summary>
        /// Set for each shot by HandleProjectileFiredEvent and cleared in OnExpired; both
        /// projectile handlers dereference it without a null check, so it must still be set when
        /// they run.
        /// </summary>
        private SkillProjectileController m_projectileController;
        private CombatVisualEffect m_impactEffect;
        private CombatProjectile m_skillProjectile;

        public override bool CanBeAborted
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Must run before any animation callback, because those dereference m_playerController,
        /// and the hit handlers use the cached character and combat controller.
        /// </summary>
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
            // projectile instead of its own.
            m_playerController.CurrentClass.overrideProjectile = m_skillProjectile;
            // Subscribed only for the length of the animation, so only a projectile fired inside
            // that window is tracked by this skill.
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

        public override SkillInstance Clone()
        {
            return Clone<FireShot>();
        }

        /// <summary>
        /// Copies only the inspector-configured values; runtime references stay as the
        /// destination's own OnCreate set them. Returns false and copies nothing when destination
        /// is null or not a FireShot.
        /// </summary>
        public override bool CopyTo(SkillInstance destination)
        {
            FireShot destinationSkill = destination as FireShot;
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
            m_projectileController = projectile.GetComponent<SkillProjectileController>();
            // A projectile without SkillProjectileController cannot report hits, so the error is
            // logged and the skill ends at once instead of waiting for an event that would never
            // arrive.
            if (m_projectileController != null)
            {
                m_projectileController.Collided += HandleProjectileCollisionEvent;
                m_projectileController.Expired += HandleProjectileDestroyed;
            }
            else
            {
                Debug.LogError("Projectile fired by FireShot skill needs a SkillProjectileController component");
                Expire();
            }
        }

        private void HandleProjectileCollisionEvent(SkillProjectileController sender, GameObject other)
        {
            // Both handlers are detached first, so a later Expired event from the same projectile
            // cannot call Expire a second time.
            m_projectileController.Collided -= HandleProjectileCollisionEvent;
            m_projectileController.Expired -= HandleProjectileDestroyed;

            // Enemy damage
            Character enemyCharacter = other.GetComponent<Character>();
            // Hits on objects without a Character still get the impact effect and camera shake
            // below; only the damage is skipped.
            if (enemyCharacter != null)
            {
                if (RPGUtils.IsAllowedToDoDamage(m_playerCharacter, enemyCharacter))
                {
                    DoDamageToCharacter(enemyCharacter);

                    // Only fills an empty target slot, so an enemy the player already targets is
                    // kept.
                    if (m_playerCombatController.CurrentTarget == null)
                    {
                        m_playerCombatController.CurrentTarget = enemyCharacter;
                    }
                }
            }

            // Impact visual effect
            if (m_impactEffect != null)
            {
                // The effect plays at the projectile's own position, not at the struck object's.
                m_impactEffect.Play(m_projectileController.transform.position);
            }

            // Camera shake
            Camera.main.SendMessage("OnCameraShake", "GroundShake");

            // Runs for every collision, whether or not damage was dealt, so one hit always ends
            // the skill.
            Expire();
        }

        private void HandleProjectileDestroyed(SkillProjectileController sender)
        {
            m_projectileController.Collided -= HandleProjectileCollisionEvent;
            m_projectileController.Expired -= HandleProjectileDestroyed;

            Expire();
        }

        private void DoDamageToCharacter(Character enemyCharacter)
        {
            int totalDamage; bool criticalAttack;
            // The element pair (Fire, m_damage) carries the damage, while the attack-type pair is
            // passed as null and 0.
            RPGUtils.CalculateSkillDamage(enemyCharacter, m_playerCharacter,
                null, 0, ElementalDamage.Fire, m_damage,
                out totalDamage, out criticalAttack);
            DamagePopupManager.ShowStandard(enemyCharacter.transform, totalDamage, criticalAttack);
        }
    }
}
