using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Beldavik.Skills.Mage;
namespace Beldavik.Skills.Mage
{
    /*
     * The Storm skill infect damage and freeze
     * the enemies in the vinicy.
     */
    [CreateAssetMenuAttribute(fileName = "New Storm Rank", menuName = "PelroRa/Skills/Mage/Storm")]
    public class Storm : SkillInstance
    {
        #region Serialized fields
        /// <summary>
        /// Damage Per second of enemies.
        /// </summary>
        [SerializeField, MinValue(1)]
        private int m_damagePerSecond;

        /// <summary>
        /// Duration of an Storm effect on enemies.
        /// </summary>
        [SerializeField, MinValue(0f)]
        private float m_stormDuration;

        /// <summary>
        /// The time duration of freeze status.
        /// </summary>
        [SerializeField, MinValue(0f)]
        private float m_freezeDuration;

        /// <summary>
        /// The chance percentage of freeze status.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private int m_chanceToFreeze;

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
        /// Prefab of the Storm visual effect.
        /// </summary>
        [SerializeField]
        private GameObject m_stormEffectPrefab;

        /// <summary>
        /// Ice Material.
        /// </summary>
        [SerializeField]
        private Material m_iceMaterial;
        #endregion
        #region Private fields
        /// <summary>
        /// The Player Combat Controller who executes the skill.
        /// </summary>
        private CombatController m_playerCombatController;
        /// <summary>
        /// The Player Character who executes the skill.
        /// </summary>
        private Character m_playerCharacter;
        private CombatVisualEffect m_stormEffect;
        #endregion
        #region Inherited properties
        public override bool CanBeAborted
        {
            get { return false; }
        }
        #endregion

        #region Public methods
        public override void OnCreate()
        {
            PlayerController playerController = PlayerController.GetInstance();
            m_playerCharacter = playerController.GetComponent<PlayerCharacter>();
            m_playerCombatController = playerController.GetComponent<CombatController>();

            m_stormEffect = CombatUtils.InstantiateVisualEffect(m_stormEffectPrefab);
        }

        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_stormEffect);
        }

        public override void OnExecute()
        {
            if (m_stormEffect != null)
            {
                // The storm is centered on the current target at cast time, or on the player when
                // there is none.
                TaskManager.StartTask(CreateStorm(m_playerCombatController.CurrentTarget));
            }
            else
            {
                // Without a visual effect the skill expires at once and deals no damage.
                Expire();
            }
        }

        public override SkillInstance Clone()
        {
            return Clone<Storm>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            // Fails and copies nothing when the destination is not a Storm.
            Storm destinationSkill = destination as Storm;

            if (destinationSkill != null)
            {
                destinationSkill.m_damagePerSecond = m_damagePerSecond;
                destinationSkill.m_stormDuration = m_stormDuration;
                destinationSkill.m_freezeDuration = m_freezeDuration;
                destinationSkill.m_chanceToFreeze = m_chanceToFreeze;
                destinationSkill.m_areaOfEffect = m_areaOfEffect;
                destinationSkill.m_areaOfEffectMask = m_areaOfEffectMask;
                destinationSkill.m_stormEffectPrefab = m_stormEffectPrefab;
                destinationSkill.m_iceMaterial = m_iceMaterial;
                return true;
            }

            return false;
        }
        #endregion
        #region Private methods
        private IEnumerator CreateStorm(Character enemyCharacter)
        {
            // The position is taken once; the storm stays there even if the target moves
            // afterwards.
            Vector3 stormPosition = (enemyCharacter != null) ? enemyCharacter.transform.position : m_playerCharacter.transform.position;
            PooledParticleEffect stormEffectInstance = m_stormEffect.Play(stormPosition);
            TaskHandle handle = TaskManager.StartTask(DoDamageOverTime(stormPosition));
            Camera.main.SendMessage("OnCameraShake", "StormSkillShake");

            // Waits for the whole damage loop before stopping the effect and expiring the skill.
            yield return handle.Coroutine;
            stormEffectInstance.Stop();
            Expire();

        }

        private IEnumerator DoDamageOverTime(Vector3 stormPosition)
        {
            float startTime = TimeManager.time;
            // Ticks once per second: a 3 s storm gives ticks at 0, 1 and 2 s, so damage totals
            // about m_damagePerSecond times the duration rounded up.
            while (TimeManager.time < startTime + m_stormDuration)
            {
                // Re-queried on each tick, so enemies entering or leaving the radius are picked up
                // or dropped.
                Collider[] colliders = Physics.OverlapSphere(stormPosition, m_areaOfEffect, m_areaOfEffectMask.value);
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
                    Character enemyCharacter = hitbox.Character;
                    // Characters that the player may not damage, including the player, are
                    // skipped.
                    if (enemyCharacter == null || !RPGUtils.IsAllowedToDoDamage(m_playerCharacter, enemyCharacter) || !damagedCharacters.Add(enemyCharacter))
                    {
                        continue;
                    }

                    // A character with several hitboxes in the sphere is damaged and rolled for
                    // freeze only once on the same tick.
                    DoDamageToCharacter(enemyCharacter);
                    ApplyFreezingEffect(enemyCharacter);

                    // Automatically set hit target to current target.
                    if (m_playerCombatController.CurrentTarget == null)
                    {
                        m_playerCombatController.CurrentTarget = enemyCharacter;
                    }
                }

                yield return new WaitForSeconds(1f);
            }
        }

        private void DoDamageToCharacter(Character enemyCharacter)
        {
            int damage = 0;
            bool isDamageCritical = false;

            // Damage is passed as ice elemental damage with no attack type.
            RPGUtils.CalculateSkillDamage(enemyCharacter, m_playerCharacter, null, 0, ElementalDamage.Ice, m_damagePerSecond, out damage, out isDamageCritical);

            DamagePopupManager.ShowStandard(enemyCharacter.transform, damage, isDamageCritical);
        }

        private void ApplyFreezingEffect(Character enemyCharacter)
        {
            //check for chance to apply freeze
            int chanceToApply = Random.Range(0, 100);
            // Both rolls yield 0 to 99.
            int chanceToResist = Random.Range(0, 100);
            // With m_chanceToFreeze 30, rolls 0 to 29 pass, so 30 percent.
            if (chanceToApply < m_chanceToFreeze)
            {
                // Resistance must be beaten strictly; with resistance 40 only rolls 41 to 99
                // freeze, and 99 or more makes the target immune.
                if (chanceToResist > enemyCharacter.Stats.IceResistance)
                {
                    FreezeStatus status = enemyCharacter.GetOrAddComponent<FreezeStatus>();
                    // An active freeze is not refreshed, so the duration does not stack across
                    // ticks.
                    if (!status.IsActive)
                    {
                        status.OnApplyEffect(m_iceMaterial, m_freezeDuration);
                    }
                }
            }
        }
        #endregion
    }
}
