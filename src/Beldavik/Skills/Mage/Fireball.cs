/*
 * A mage projectile skill rank that deals fire damage on impact. During the cast animation it
 * makes the class fire its own projectile and hooks the fired projectile's Collided and Expired
 * events. The first collision damages a Character that may be damaged, makes it the combat target
 * if the player has none, plays the impact effect, shakes the camera and ends the skill. Expiry
 * without a hit, or a projectile lacking SkillProjectileController, ends the skill with no damage.
 * The effect and the projectile are instantiated in OnCreate and destroyed in OnCleanup.
 */
using UnityEngine;

namespace Beldavik.Skills.Mage
{
    [CreateAssetMenu(fileName = "New Fireball Rank", menuName = "Brightforge Studio/Skills/Mage/Fireball")]
    public class Fireball : SkillInstance
    {
        // Inspector Variables
        [SerializeField]
        [MinValue(1)]
        private int m_damage;
        
        [SerializeField]
        private GameObject m_impactEffectPrefab;
        [SerializeField]
        private GameObject m_attackPrefab;

        // Cache
        private SkillProjectileController m_projectileController;
        private PlayerController m_playerController;
        private PlayerCharacter m_playerCharacter;
        private CombatController m_playerCombatController;
        private CombatVisualEffect m_impactEffect;
        private CombatProjectile m_skillProjectile;
        
        /// <summary>
        /// Since this is false, SkillInstance.Abort skips OnAbort, and the skill ends only through
        /// the projectile callbacks.
        /// </summary>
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
            m_playerCharacter = m_playerController.GetComponent<PlayerCharacter>();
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
            // The projectile override and the fired hook both last only for the animation, so only
            // a projectile fired during the cast is tracked.
            m_playerController.CurrentClass.overrideProjectile = m_skillProjectile;
            m_playerController.ProjectileFired += HandleProjectileFiredEvent;
        }

        public override void OnAnimationEnd()
        {
            // This restores the class's normal projectile. A fireball already in flight keeps its
            // collision and expiry hooks.
            m_playerController.CurrentClass.overrideProjectile = null;
            m_playerController.ProjectileFired -= HandleProjectileFiredEvent;
        }

        protected override void OnExpired()
        {
            // Both callbacks unhook the events before calling Expire, so dropping the controller
            // here leaves no dangling subscription.
            m_projectileController = null;
        }

        public override SkillInstance Clone()
        {
            return Clone<Fireball>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            // Only inspector values move to the copy. Cached references and effect instances are
            // rebuilt by the copy's own OnCreate.
            Fireball fireball = destination as Fireball;
            
            if(fireball != null)
            {
                fireball.m_damage = m_damage;
                fireball.m_impactEffectPrefab = m_impactEffectPrefab;
                fireball.m_attackPrefab = m_attackPrefab;

                return true;
            }

            return false;
        }

        private void HandleProjectileFiredEvent(GameObject projectile)
        {
            // A fired object without SkillProjectileController is logged as an error and ends the
            // skill immediately.
            m_projectileController = projectile.GetComponent<SkillProjectileController>();

            if(m_projectileController != null)
            {
                m_projectileController.Collided += HandleProjectileCollisionEvent;
                m_projectileController.Expired += HandleProjectileDestroyed;
            }
            else
            {
                Debug.LogError("Projectile fired by Fireball skill needs a SkilProjectileController component");
                Expire();
            }
        }

        private void HandleProjectileCollisionEvent(SkillProjectileController sender, GameObject other)
        {
            // Unhooking both events first handles only the first collision, and stops a later
            // Expired event from running Expire again.
            m_projectileController.Collided -= HandleProjectileCollisionEvent;
            m_projectileController.Expired -= HandleProjectileDestroyed;

            var enemyCharacter = other.GetComponent<Character>();

            // Scenery and targets that RPGUtils refuses take no damage, but the impact, camera
            // shake and expiry below still happen.
            if (enemyCharacter != null && RPGUtils.IsAllowedToDoDamage(m_playerCharacter, enemyCharacter)) //if it's an enemy and not friendly
            {
                DoDamageToCharacter(enemyCharacter);

                if (m_playerCombatController.CurrentTarget == null)
                    m_playerCombatController.CurrentTarget = enemyCharacter;
            }

            // The position is read while m_projectileController is still set. Expire, called last,
            // clears it through OnExpired.
            if (m_impactEffect != null)
                m_impactEffect.Play(m_projectileController.transform.position);

            // RequireReceiver makes Unity log an error when no component on the main camera
            // handles OnCameraShake.
            Camera.main.SendMessage("OnCameraShake", "GroundShake", SendMessageOptions.RequireReceiver);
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
            int damage;
            bool crit;
            
            // RPGUtils computes the final fire damage and the crit flag from m_damage, and the
            // popup displays them at the enemy.
            RPGUtils.CalculateSkillDamage(enemyCharacter, m_playerCharacter, null, 0, ElementalDamage.Fire, m_damage, out damage, out crit);
            DamagePopupManager.ShowStandard(enemyCharacter.transform, damage, crit);
        }
    }
}
