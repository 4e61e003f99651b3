/*
 * Skill asset that swaps the player's attack projectile for a shackle projectile during its
 * animation and reacts to where that projectile lands. OnAnimationStart sets the class override
 * and listens for ProjectileFired, and OnAnimationEnd undoes both. The fired projectile's
 * SkillProjectileController is watched for a collision or for expiry. A collision deals magical
 * damage and may stun a character the player may damage. Either event detaches both handlers and
 * expires the skill, which cannot be aborted.
 */
using UnityEngine;

namespace Beldavik.Skills.Ranger
{
    [CreateAssetMenu(fileName = "New Shackle Rank", menuName = "Game Studio/Skills/Ranger/Shackle")]
    public class Shackle : SkillInstance
    {
        [SerializeField][MinValue(0)] private int m_damage;
        [SerializeField][MinValue(0.0f)] private float m_stunDuration;
        [SerializeField][Range(0, 100)] private int m_chanceToStun;
        [SerializeField][Tooltip("This is the effect used if the target doesn't have an OverrideSkillEffects component.")] private GameObject m_fallbackStunEffectPrefab;
        [SerializeField] private GameObject m_attackPrefab;

        private PlayerController m_playerController;
        private Character m_playerCharacter;
        /// <summary>
        /// Controller of the last fired shackle projectile; it is set in HandleProjectileFiredEvent
        /// and cleared in OnExpired.
        /// </summary>
        private SkillProjectileController m_projectileController;
        private CombatVisualEffect m_fallbackStunEffect;
        private CombatProjectile m_skillProjectile;

        public override bool CanBeAborted { get { return false; } }

        public override void OnCreate()
        {
            m_playerController = PlayerController.GetInstance();
            m_playerCharacter = m_playerController.GetComponent<Character>();
            m_fallbackStunEffect = CombatUtils.InstantiateVisualEffect(m_fallbackStunEffectPrefab);
            m_skillProjectile = CombatUtils.InstantiateProjectile(m_attackPrefab);
        }

        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_fallbackStunEffect);
            CombatUtils.DestroyProjectile(m_skillProjectile);
        }

        public override void OnAnimationStart()
        {
            // Only projectiles fired between animation start and animation end use the shackle
            // projectile and are tracked.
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

        public override SkillInstance Clone()
        {
            return Clone<Shackle>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            Shackle shackle = destination as Shackle;

            if (shackle != null)
            {
                shackle.m_damage = m_damage;
                shackle.m_stunDuration = m_stunDuration;
                shackle.m_chanceToStun = m_chanceToStun;
                shackle.m_fallbackStunEffectPrefab = m_fallbackStunEffectPrefab;
                shackle.m_attackPrefab = m_attackPrefab;

                return true;
            }

            return false;
        }

        private void HandleProjectileFiredEvent(GameObject projectile)
        {
            m_projectileController = projectile.GetComponent<SkillProjectileController>();

            if (m_projectileController != null)
            {
                m_projectileController.Collided += HandleProjectileCollisionEvent;
                m_projectileController.Expired += HandleProjectileDestroyed;
            }
            else
            {
                Debug.LogError("Projectile fired by Shackle skill needs a SkillProjectileController component");
                // Without the controller no hit can be observed, so the skill expires at once
                // rather than being left waiting.
                Expire();
            }
        }

        private void HandleProjectileCollisionEvent(SkillProjectileController sender, GameObject other)
        {
            // Detaching both handlers first means a later expiry of the same projectile cannot
            // call Expire again through HandleProjectileDestroyed.
            m_projectileController.Collided -= HandleProjectileCollisionEvent;
            m_projectileController.Expired -= HandleProjectileDestroyed;

            // The collided object must itself carry the Character component; a hit on any other
            // object still ends the skill, without damage.
            Character character = other.GetComponent<Character>();

            if (character != null && RPGUtils.IsAllowedToDoDamage(m_playerCharacter, character))
            {
                DoDamageToCharacter(character);
                ApplyStunEffect(character);
            }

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
            int damageToDeal = 0;
            bool isCritical = false;

            RPGUtils.CalculateSkillDamage(enemyCharacter, m_playerCharacter, AttackType.Magical, m_damage, null, 0, out damageToDeal, out isCritical);

            DamagePopupManager.ShowStandard(enemyCharacter.transform, damageToDeal, isCritical);
        }

        private void ApplyStunEffect(Character enemyCharacter)
        {
            // Both rolls are 0 to 99. An m_chanceToStun of 25 passes on 0 to 24, and a
            // StunResistance of 70 needs a roll of 71 or more, so the overall chance is about 7 in
            // 100.
            int chanceRoll = UnityEngine.Random.Range(0, 100);
            int statusResistanceTest = UnityEngine.Random.Range(0, 100);

            if (chanceRoll < m_chanceToStun && statusResistanceTest > enemyCharacter.Stats.StunResistance)
            {
                OverrideSkillEffects overrideSkillEffects = enemyCharacter.GetComponent<OverrideSkillEffects>();
                // Uses the target's ShackleStunEffect when one is set, and otherwise the fallback
                // effect from OnCreate.
                CombatVisualEffect overrideStunEffect = overrideSkillEffects != null ? overrideSkillEffects.ShackleStunEffect : null;
                CombatVisualEffect stunEffect = overrideStunEffect != null ? overrideStunEffect : m_fallbackStunEffect;
                StunStatus stunStatus = enemyCharacter.GetOrAddComponent<StunStatus>();
                stunStatus.OnApplyEffect(m_playerCharacter, stunEffect, m_stunDuration);
            }
        }
    }
}
