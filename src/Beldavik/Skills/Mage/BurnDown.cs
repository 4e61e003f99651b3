/*
 * A mage projectile skill rank. While the cast animation plays, it swaps the class's projectile
 * for its own and listens for the fired projectile. The projectile's first collision deals fire
 * damage to a Character that may be damaged, may leave a burn-over-time status, plays an impact
 * effect, shakes the camera and ends the skill. If the projectile expires without a hit, or lacks
 * a SkillProjectileController, the skill ends with no damage. The effects and the projectile are
 * instantiated once in OnCreate and destroyed in OnCleanup.
 */
using UnityEngine;

namespace Beldavik.Skills.Mage
{
    [CreateAssetMenu(fileName = "New BurnDown Rank", menuName = "Brightforge Studio/Skills/Mage/Burn Down")]
    public class BurnDown : SkillInstance
    {
        // Inspector Variables
        [SerializeField][MinValue(1)]
        private int m_damage;
        
        [SerializeField][MinValue(1)]
        private int m_burnDamagePerSecond;

        [SerializeField][MinValue(0)]
        private float m_burnDuration;
        
        /// <summary>
        /// Percent chance to burn. Random.Range(0, 100) yields 0 to 99, so 0 never burns and 100
        /// always passes the chance roll, though fire resistance is still checked.
        /// </summary>
        [SerializeField][Range(0, 100)]
        private int m_chanceToBurn;

        [SerializeField][Tooltip("This is the effect used if the target doesn't have an OverrideSkillEffects component.")]
        private GameObject m_fallbackBurnEffectPrefab;
        [SerializeField]
        private GameObject m_impactEffectPrefab;
        [SerializeField]
        private GameObject m_attackPrefab;

        // Cache
        private SkillProjectileController m_projectileController;
        private PlayerController m_playerController;
        private PlayerCharacter m_playerCharacter;
        private CombatController m_playerCombatController;
        /// <summary>
        /// These are scene instances built from the prefabs in OnCreate. They are reused by every
        /// cast of this asset and freed in OnCleanup.
        /// </summary>
        private CombatVisualEffect m_fallbackBurnEffect;
        private CombatVisualEffect m_impactEffect;
        private CombatProjectile m_skillProjectile;

        /// <summary>
        /// Because this returns false, SkillInstance.Abort does nothing here, and the event
        /// subscriptions are released only by the collision, projectile-expired and animation-end
        /// paths.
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
            // This expects a PlayerController instance that also carries PlayerCharacter and
            // CombatController components.
            m_playerController = PlayerController.GetInstance();
            m_playerCharacter = m_playerController.GetComponent<PlayerCharacter>();
            m_playerCombatController = m_playerController.GetComponent<CombatController>();
            m_fallbackBurnEffect = CombatUtils.InstantiateVisualEffect(m_fallbackBurnEffectPrefab);
            m_impactEffect = CombatUtils.InstantiateVisualEffect(m_impactEffectPrefab);
            m_skillProjectile = CombatUtils.InstantiateProjectile(m_attackPrefab);
        }

        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_fallbackBurnEffect);
            CombatUtils.DestroyVisualEffect(m_impactEffect);
            CombatUtils.DestroyProjectile(m_skillProjectile);
        }

        public override void OnAnimationStart()
        {
            // The class fires this skill's projectile instead of its own, and the fired handler is
            // hooked only for the animation window. Projectiles fired outside that window are
            // ignored.
            m_playerController.CurrentClass.overrideProjectile = m_skillProjectile;
            m_playerController.ProjectileFired += HandleProjectileFiredEvent;
        }

        public override void OnAnimationEnd()
        {
            // Both changes are undone so later normal attacks use the class's projectile again. A
            // projectile already in flight keeps its own Collided and Expired hooks.
            m_playerController.CurrentClass.overrideProjectile = null;
            m_playerController.ProjectileFired -= HandleProjectileFiredEvent;
        }

        protected override void OnExpired()
        {
            // Every path that calls Expire has already unhooked the projectile events, so the
            // cached controller can be dropped here.
            m_projectileController = null;
        }

        public override SkillInstance Clone()
        {
            return Clone<BurnDown>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            // Only inspector values are copied. The clone's cached references and instantiated
            // effects stay null until its own OnCreate runs.
            BurnDown burnDown = destination as BurnDown;
            
            if(burnDown != null)
            {
                burnDown.m_damage = m_damage;
                burnDown.m_burnDamagePerSecond = m_burnDamagePerSecond;
                burnDown.m_burnDuration = m_burnDuration;
                burnDown.m_chanceToBurn = m_chanceToBurn;
                burnDown.m_fallbackBurnEffectPrefab = m_fallbackBurnEffectPrefab;
                burnDown.m_impactEffectPrefab = m_impactEffectPrefab;
                burnDown.m_attackPrefab = m_attackPrefab;

                return true;
            }

            return false;
        }

        private void HandleProjectileFiredEvent(GameObject projectile)
        {
            // The fired object must carry a SkillProjectileController. Without one, the error is
            // logged and the skill ends at once.
            m_projectileController = projectile.GetComponent<SkillProjectileController>();

            if(m_projectileController != null)
            {
                m_projectileController.Collided += HandleProjectileCollisionEvent;
                m_projectileController.Expired += HandleProjectileDestroyed;
            }
            else
            {
                Debug.LogError("Projectile fired by BurnDown skill needs a SkilProjectileController component");
                Expire();
            }
        }

        private void HandleProjectileCollisionEvent(SkillProjectileController sender, GameObject other)
        {
            // Unhooking both events first means only the first hit is handled, and a later Expired
            // event cannot call Expire a second time.
            m_projectileController.Collided -= HandleProjectileCollisionEvent;
            m_projectileController.Expired -= HandleProjectileDestroyed;

            var enemyCharacter = other.GetComponent<Character>();

            // Hits on non-Characters, or on targets RPGUtils refuses, skip damage and burn, but
            // still play the impact, shake the camera and end the skill.
            if (enemyCharacter != null && RPGUtils.IsAllowedToDoDamage(m_playerCharacter, enemyCharacter)) //if it's an enemy and not friendly
            {
                DoDamageToCharacter(enemyCharacter);
                ApplyBurningEffect(enemyCharacter);

                // The hit enemy becomes the combat target only when the player has none, so an
                // existing target is kept.
                if (m_playerCombatController.CurrentTarget == null)
                    m_playerCombatController.CurrentTarget = enemyCharacter;
            }

            // The impact position is read from m_projectileController. This must happen before
            // Expire, because OnExpired clears that reference.
            if (m_impactEffect != null)
                m_impactEffect.Play(m_projectileController.transform.position);

            // With RequireReceiver, Unity logs an error if nothing on the main camera handles
            // OnCameraShake.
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

            // RPGUtils turns the base m_damage into the final fire damage and a crit flag, and the
            // popup shows that result.
            RPGUtils.CalculateSkillDamage(enemyCharacter, m_playerCharacter, null, 0, ElementalDamage.Fire, m_damage, out damage, out crit);
            DamagePopupManager.ShowStandard(enemyCharacter.transform, damage, crit);
        }

        private void ApplyBurningEffect(Character enemyCharacter)
        {
            // There are two independent rolls from 0 to 99. For example, with a chance of 30 and
            // fire resistance of 40, the burn needs the first roll to be 0–29 and the second to be
            // 41–99. A resistance of 99 or more never burns.
            int addDoTPercentage = Random.Range(0, 100);
            int resistBurning = Random.Range(0, 100);

            if (addDoTPercentage < m_chanceToBurn && resistBurning > enemyCharacter.Stats.FireResistance)
            {
                OverrideSkillEffects skillEffects = enemyCharacter.GetComponent<OverrideSkillEffects>();
                CombatVisualEffect overrideEffect = skillEffects != null ? skillEffects.BurnDownEffect : null;
                // A per-target BurnDownEffect from OverrideSkillEffects wins, and the shared
                // fallback instance is used otherwise.
                CombatVisualEffect burnDownEffect = overrideEffect != null ? overrideEffect : m_fallbackBurnEffect;

                // Add a DoT component to the enemy and set the effect
                var component = enemyCharacter.GetOrAddComponent<BurnStatus>();
                // GetOrAddComponent reuses a BurnStatus the target already has, so a repeat burn
                // goes to that same component.
                component.OnApplyEffect(enemyCharacter, m_playerCharacter, m_burnDamagePerSecond, m_burnDuration, burnDownEffect);
            }
        }
    }
}
