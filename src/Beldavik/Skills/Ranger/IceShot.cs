/*
 * Fires a projectile that raises the player's damage while it is in flight and may freeze
 * characters around the point of impact. OnCreate builds a hidden, unsaved damage-multiplier buff
 * plus the impact effect and projectile, and OnInit sets the buff's multiplier from the configured
 * percentage. The animation callbacks swap in the projectile and listen for its fire event. Once
 * it is fired, the buff goes on the player and the projectile's Collided and Destroyed events are
 * watched. On a permitted hit, each character inside the sphere gets one freeze roll. Either event
 * ends the skill, and OnExpired expires the buff.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beldavik.Skills.Ranger
{
    [CreateAssetMenu(fileName = "New IceShot Rank", menuName = "Nimbus Works/Skills/Ranger/Ice Shot")]
    public class IceShot : SkillInstance
    {
        /// <summary>
        /// Percentage that OnInit turns into a float multiplier, e.g. 150 becomes 1.5.
        /// </summary>
        [SerializeField, MinValue(0)]
        private int m_damageMultiplier;
        [SerializeField, MinValue(0)]
        private float m_freezeDuration;
        /// <summary>
        /// Freeze probability in percent, tested against a 0–99 roll in
        /// HandleProjectileCollisionEvent.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private int m_chanceToFreeze;
        /// <summary>
        /// Radius of the sphere, centred on the struck enemy, in which freeze rolls are made.
        /// </summary>
        [SerializeField]
        private float m_areaOfEffect;
        /// <summary>
        /// Only colliders on these layers are returned by the overlap query.
        /// </summary>
        [SerializeField]
        private LayerMask m_areaOfEffectMask;
        [SerializeField]
        private GameObject m_impactEffectPrefab;
        [SerializeField]
        private GameObject m_attackPrefab;
        [SerializeField]
        private Material m_iceMaterial;

        private PlayerController m_playerController;
        private Character m_playerCharacter;
        private ProjectileStatus m_projectileStatus;
        private DamageMultiplierBuff m_damageBuff;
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
            m_impactEffect = CombatUtils.InstantiateVisualEffect(m_impactEffectPrefab);
            m_skillProjectile = CombatUtils.InstantiateProjectile(m_attackPrefab);
        }

        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_impactEffect);
            CombatUtils.DestroyProjectile(m_skillProjectile);
        }

        protected override void OnInit(Skill skill)
        {
            // Float division keeps the fraction: 150 / 100.0f is 1.5, where integer division would
            // give 1. Reset runs after the new multiplier is set.
            m_damageBuff.DamageMultiplier = m_damageMultiplier / 100.0f;
            m_damageBuff.Reset();
        }

        public override void OnAnimationStart()
        {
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
            // Removes the damage boost that HandleProjectileFiredEvent added to the player.
            m_damageBuff.Expire();
            m_projectileStatus = null;
        }

        public override SkillInstance Clone()
        {
            return Clone<IceShot>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            IceShot destinationSkill = destination as IceShot;
            if (destinationSkill != null)
            {
                destinationSkill.m_damageMultiplier = m_damageMultiplier;
                destinationSkill.m_freezeDuration = m_freezeDuration;
                destinationSkill.m_chanceToFreeze = m_chanceToFreeze;
                destinationSkill.m_areaOfEffect = m_areaOfEffect;
                destinationSkill.m_areaOfEffectMask = m_areaOfEffectMask;
                destinationSkill.m_impactEffectPrefab = m_impactEffectPrefab;
                destinationSkill.m_attackPrefab = m_attackPrefab;
                destinationSkill.m_iceMaterial = m_iceMaterial;
                return true;
            }
            return false;
        }

        private void HandleProjectileFiredEvent(GameObject projectile)
        {
            m_projectileStatus = projectile.GetComponent<ProjectileStatus>();
            if (m_projectileStatus != null)
            {
                // The boost is added only after the projectile has the needed component; OnExpired
                // takes it off again.
                m_playerCharacter.AddBuff(m_damageBuff);
                m_projectileStatus.Collided += HandleProjectileCollisionEvent;
                m_projectileStatus.Destroyed += HandleProjectileDestroyed;
            }
            else
            {
                Debug.LogError("Projectile fired by IceShot skill needs a ProjectileStatus component");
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

            // Unlike in the other shots, the impact effect and the area query both run only for a
            // permitted target.
            if (RPGUtils.IsAllowedToDoDamage(m_playerCharacter, enemyCharacter))
            {

                // Impact visual effect
                if (m_impactEffect != null)
                {
                    m_impactEffect.Play(enemyCharacter.transform.position);

                }


                // Area of effect
                Collider[] colliders = Physics.OverlapSphere(enemyCharacter.transform.position, m_areaOfEffect, m_areaOfEffectMask.value);
                // A character can own several hitbox colliders. Add returns false for a repeat, so
                // each character is rolled exactly once.
                HashSet<Character> rolledCharacters = new HashSet<Character>();
                // The struck enemy is rolled too if one of its colliders lies inside the sphere
                // and on the mask.
                foreach (Collider collider in colliders)
                {
                    CharacterHitbox characterHitbox = collider.GetComponent<CharacterHitbox>();
                    Character character = characterHitbox.Character;
                    if (character != null && rolledCharacters.Add(character))
                    {
                        // Enemy freeze
                        if (RPGUtils.IsAllowedToDoDamage(m_playerCharacter, character))
                        {
                            // The int overload of Random.Range excludes the upper bound, so both
                            // rolls fall in 0–99. With m_chanceToFreeze 30, rolls 0–29 pass (30%).
                            // With IceResistance 40, rolls 41–99 pass (59%). A resistance of 99 or
                            // more prevents freezing entirely.
                            int chance = Random.Range(0, 100);
                            int resistance = Random.Range(0, 100);
                            if (chance < m_chanceToFreeze && resistance > character.Stats.IceResistance)
                            {
                                FreezeStatus freezeStatus = character.GetOrAddComponent<FreezeStatus>();
                                freezeStatus.OnApplyEffect(m_iceMaterial, m_freezeDuration);
                            }
                        }
                    }
                }

            }

            // Reached whether or not the target was permitted, so any collision ends the skill.
            Expire();
        }

        private void HandleProjectileDestroyed(ProjectileStatus sender)
        {
            if (m_projectileStatus != null)
            {
                m_projectileStatus.Collided -= HandleProjectileCollisionEvent;
                m_projectileStatus.Destroyed -= HandleProjectileDestroyed;
            }

            // A projectile destroyed without a hit still ends the skill, which also expires the
            // damage buff.
            Expire();
        }
    }
}
