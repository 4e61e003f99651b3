/*
 * Fires a projectile that raises the player's damage while it is in flight and may poison the
 * character it hits. OnCreate builds a hidden, unsaved damage-multiplier buff, a fallback poison
 * effect, the impact effect and the projectile. OnInit sets the buff's multiplier from the
 * configured percentage. The animation callbacks swap in the projectile and listen for its fire
 * event. Once it is fired, the buff goes on the player and the Collided and Destroyed events are
 * watched. A permitted hit gets one poison roll, and either event ends the skill, whose OnExpired
 * removes the buff.
 */
using UnityEngine;

namespace Beldavik.Skills.Ranger
{
    [CreateAssetMenu(fileName = "New PoisonShot Rank", menuName = "Nimbus Works/Skills/Ranger/Poison Shot")]
    public class PoisonShot : SkillInstance
    {
        /// <summary>
        /// Percentage that OnInit turns into a float multiplier, e.g. 120 becomes 1.2.
        /// </summary>
        [SerializeField, MinValue(0)]
        private int m_damageMultiplier;
        [SerializeField, MinValue(0)]
        private float m_poisonDuration;
        /// <summary>
        /// Poison probability in percent, tested against a 0–99 roll in ApplyPoisonEffect.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private int m_chanceToPoison;
        /// <summary>
        /// Passed to PoisonStatus together with m_poisonDuration when a poison roll succeeds.
        /// </summary>
        [SerializeField, MinValue(0)]
        private int m_poisonDamagePerSecond;
        [SerializeField, Tooltip("This is the effect used if the target doesn't have an OverrideSkillEffects component.")]
        private GameObject m_fallbackPoisonEffectPrefab;

        [SerializeField]
        private GameObject m_impactEffectPrefab;
        [SerializeField]
        private GameObject m_attackPrefab;

        private PlayerController m_playerController;
        private Character m_playerCharacter;
        private ProjectileStatus m_projectileStatus;
        private DamageMultiplierBuff m_damageBuff;
        private CombatVisualEffect m_fallbackPoisonEffect;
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
            // One buff is built here and reused for every shot. It is hidden from the UI and
            // excluded from saving, and it is only attached between firing and expiry.
            m_damageBuff = new DamageMultiplierBuff();
            m_damageBuff.HideInUI = true;
            m_damageBuff.CanBeSaved = false;
            // Built once and shared by every target that has no character-specific poison effect.
            m_fallbackPoisonEffect = CombatUtils.InstantiateVisualEffect(m_fallbackPoisonEffectPrefab);
            m_impactEffect = CombatUtils.InstantiateVisualEffect(m_impactEffectPrefab);
            m_skillProjectile = CombatUtils.InstantiateProjectile(m_attackPrefab);
        }

        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_fallbackPoisonEffect);
            CombatUtils.DestroyVisualEffect(m_impactEffect);
            CombatUtils.DestroyProjectile(m_skillProjectile);
        }

        protected override void OnInit(Skill skill)
        {
            // Float division keeps the fraction; integer division would turn 120 / 100 into 1.
            m_damageBuff.DamageMultiplier = m_damageMultiplier / 100.0f;
            m_damageBuff.Reset();
        }

        public override void OnAnimationStart()
        {
            // Until OnAnimationEnd clears it, the player's current class fires this skill's
            // projectile.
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
            // Removes the damage boost added when the projectile was fired.
            m_damageBuff.Expire();
            m_projectileStatus = null;
        }



        public override SkillInstance Clone()
        {
            return Clone<PoisonShot>();
        }

        /// <summary>
        /// Copies only the inspector values, including the fallback effect prefab, and returns
        /// false when destination is not a PoisonShot.
        /// </summary>
        public override bool CopyTo(SkillInstance destination)
        {
            PoisonShot destinationSkill = destination as PoisonShot;
            if (destinationSkill != null)
            {
                destinationSkill.m_damageMultiplier = m_damageMultiplier;
                destinationSkill.m_poisonDuration = m_poisonDuration;
                destinationSkill.m_chanceToPoison = m_chanceToPoison;
                destinationSkill.m_poisonDamagePerSecond = m_poisonDamagePerSecond;
                destinationSkill.m_fallbackPoisonEffectPrefab = m_fallbackPoisonEffectPrefab;
                destinationSkill.m_impactEffectPrefab = m_impactEffectPrefab;
                destinationSkill.m_attackPrefab = m_attackPrefab;
                return true;
            }
            return false;
        }

        private void HandleProjectileFiredEvent(GameObject projectile)
        {
            m_projectileStatus = projectile.GetComponent<ProjectileStatus>();
            if (m_projectileStatus != null)
            {
                // The boost is added only once the projectile has the needed component; OnExpired
                // takes it off again.
                m_playerCharacter.AddBuff(m_damageBuff);
                m_projectileStatus.Collided += HandleProjectileCollisionEvent;
                m_projectileStatus.Destroyed += HandleProjectileDestroyed;
            }
            else
            {
                Debug.LogError("Projectile fired by PoisonShot skill needs a ProjectileStatus component");
                Expire();
            }
        }

        private void HandleProjectileCollisionEvent(ProjectileStatus sender, Character enemyCharacter)
        {
            // OnExpired clears this reference, so the check keeps a late event from dereferencing
            // null.
            if (m_projectileStatus != null)
            {
                m_projectileStatus.Collided -= HandleProjectileCollisionEvent;
                m_projectileStatus.Destroyed -= HandleProjectileDestroyed;
            }

            // Only the poison roll depends on permission; the impact effect below plays for every
            // hit.
            if (RPGUtils.IsAllowedToDoDamage(m_playerCharacter, enemyCharacter))
            {
                // Enemy poisoning
                ApplyPoisonEffect(enemyCharacter);
            }
            

            // Impact visual effect
            if (m_impactEffect != null)
            {
                // Plays at the struck character's position rather than at the projectile's.
                m_impactEffect.Play(enemyCharacter.transform.position);
            }

            // Runs for every collision, so the damage buff is always expired after the first hit.
            Expire();
        }

        private void HandleProjectileDestroyed(ProjectileStatus sender)
        {
            if (m_projectileStatus != null)
            {
                m_projectileStatus.Collided -= HandleProjectileCollisionEvent;
                m_projectileStatus.Destroyed -= HandleProjectileDestroyed;
            }

            // A projectile destroyed without a hit still ends the skill and removes the buff.
            Expire();
        }

        private void ApplyPoisonEffect(Character enemyCharacter)
        {
            // Both rolls fall in 0–99, because the int overload of Random.Range excludes 100. With
            // m_chanceToPoison 25, rolls 0–24 pass (25%). With PoisonResistance 60, rolls 61–99
            // pass (39%). At 100 the chance check always passes, and at 0 it never does.
            int chance = Random.Range(0, 100);
            int resistance = Random.Range(0, 100);
            if (chance < m_chanceToPoison && resistance > enemyCharacter.Stats.PoisonResistance)
            {

                OverrideSkillEffects overrideSkillEffects = enemyCharacter.GetComponent<OverrideSkillEffects>();
                // Two cases fall back to m_fallbackPoisonEffect: no OverrideSkillEffects
                // component, or one whose PoisonShotEffect is null.
                CombatVisualEffect characterSpecificPoisonEffect = overrideSkillEffects != null ? overrideSkillEffects.PoisonShotEffect : null;
                CombatVisualEffect poisonEffect = characterSpecificPoisonEffect != null ? characterSpecificPoisonEffect : m_fallbackPoisonEffect;

                PoisonStatus poisonStatus = enemyCharacter.GetOrAddComponent<PoisonStatus>();
                // The player is passed as the poison's source, along with the per-second damage,
                // the duration and the chosen effect.
                poisonStatus.OnApplyEffect(enemyCharacter, m_playerCharacter, m_poisonDamagePerSecond, m_poisonDuration, poisonEffect);
            }
        }
    }
}
