/*
 * Skill asset that rains arrows for a set time around the player's current target, or around the
 * player when there is no target. OnExecute starts the SpawnArrows task, which fires arrows from
 * random points above that spot at a fixed interval and then waits for every arrow to finish
 * before it expires the skill. A hit on a character the player may damage deals magical damage and
 * may stun that character, using the target's own stun effect when it has one.
 */
using System.Collections;
using UnityEngine;

namespace Beldavik.Skills.Ranger
{
    [CreateAssetMenu(fileName = "New RainOfArrows Rank", menuName = "Game Studio/Skills/Ranger/Rain Of Arrows")]
    public class RainOfArrows : SkillInstance
    {
        [MinValue(1)]
        [SerializeField] private int m_damage;
        [MinValue(0.0f)]
        [SerializeField] private float m_stunDuration;
        [Range(0, 100)]
        [SerializeField] private int m_chanceToStun;
        [MinValue(0.0f)]
        [SerializeField] private float m_spellDuration;
        [MinValue(0.0f)]
        [SerializeField] private float m_arrowSpawnRadius;
        [MinValue(0.0f)]
        [SerializeField] private float m_arrowSpawnHeight;
        [MinValue(0.0f)]
        [SerializeField] private float m_arrowSpawnInterval;
        [SerializeField] private GameObject m_arrowPrefab;
        [Tooltip("This is the effect used if the target doesn't have an OverrideSkillEffects component.")]
        [SerializeField] private GameObject m_fallbackStunEffectPrefab;

        private CombatController m_playerCombatController;
        private Character m_playerCharacter;
        /// <summary>
        /// Handle of the running SpawnArrows task, kept so that OnCleanup can kill it.
        /// </summary>
        private TaskHandle m_spawnArrowsHandle;
        private CombatVisualEffect m_fallbackStunEffect;
        private CombatProjectile m_arrowProjectile;

        public override bool CanBeAborted { get { return false; } }

        public override void OnCreate()
        {
            PlayerController playerController = PlayerController.GetInstance();
            m_playerCharacter = playerController.GetComponent<Character>();
            m_playerCombatController = playerController.GetComponent<CombatController>();
            m_fallbackStunEffect = CombatUtils.InstantiateVisualEffect(m_fallbackStunEffectPrefab);
            m_arrowProjectile = CombatUtils.InstantiateProjectile(m_arrowPrefab);
        }

        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_fallbackStunEffect);
            CombatUtils.DestroyProjectile(m_arrowProjectile);

            if (m_spawnArrowsHandle != null && m_spawnArrowsHandle.IsRunning)
            {
                m_spawnArrowsHandle.Kill();
            }
        }

        public override void OnExecute()
        {
            if (m_arrowProjectile != null)
            {
                // Without an arrow projectile, no arrows are spawned.
                m_spawnArrowsHandle = TaskManager.StartTask(SpawnArrows());
            }
        }

        public override SkillInstance Clone()
        {
            return Clone<RainOfArrows>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            RainOfArrows rainOfArrows = destination as RainOfArrows;

            if (rainOfArrows != null)
            {
                rainOfArrows.m_damage = m_damage;
                rainOfArrows.m_stunDuration = m_stunDuration;
                rainOfArrows.m_chanceToStun = m_chanceToStun;
                rainOfArrows.m_spellDuration = m_spellDuration;
                rainOfArrows.m_arrowSpawnRadius = m_arrowSpawnRadius;
                rainOfArrows.m_arrowSpawnHeight = m_arrowSpawnHeight;
                rainOfArrows.m_arrowSpawnInterval = m_arrowSpawnInterval;
                rainOfArrows.m_arrowPrefab = m_arrowPrefab;
                rainOfArrows.m_fallbackStunEffectPrefab = m_fallbackStunEffectPrefab;
            }

            // Returns true when the fields were copied, like the other skills' CopyTo.
            return rainOfArrows != null;
        }

        private IEnumerator SpawnArrows()
        {
            float endTime = TimeManager.time + m_spellDuration;
            // The centre is captured once, so arrows keep falling where the target stood at cast
            // time even if it moves away.
            Vector3 position = m_playerCombatController.CurrentTarget != null ? m_playerCombatController.CurrentTarget.transform.position : m_playerCharacter.transform.position;

            while (TimeManager.time < endTime)
            {
                Vector2 rand = UnityEngine.Random.insideUnitCircle;
                Vector3 offset = new Vector3(rand.x, 0.0f, rand.y);

                // insideUnitCircle only supplies a direction here, and the distance comes from
                // Random.value: a value of 0.5 with a radius of 4 puts the arrow 2 units from the
                // centre.
                offset.Normalize();
                offset *= UnityEngine.Random.value * m_arrowSpawnRadius;
                // The height is set after scaling, so the random distance does not change it.
                offset.y = m_arrowSpawnHeight;

                CreateArrow(position + offset);

                // With a duration of 3 and an interval of 0.5, this spawns about six arrows, and
                // the first one spawns at once.
                yield return new WaitForSeconds(m_arrowSpawnInterval);
            }

            // Waiting for every pooled arrow keeps the skill alive until the last one has landed
            // or expired.
            while (m_arrowProjectile.AnyActiveInstances)
            {
                yield return null;
            }

            Expire();
        }

        private void CreateArrow(Vector3 position)
        {
            PooledProjectile projectile = m_arrowProjectile.SpawnAndFire(m_playerCharacter, position, Quaternion.identity);
            RainOfArrowsProjectile arrow = projectile.GetComponent<RainOfArrowsProjectile>();

            // Handlers are attached before OnFired because OnFired raises Collided synchronously
            // when its downward cast hits a character.
            arrow.Collided += HandleArrowCollided;
            arrow.Destroyed += HandleArrowDestroyed;
            arrow.OnFired();
        }

        private void HandleArrowCollided(RainOfArrowsProjectile arrow, Character character)
        {
            // Both handlers are detached on the first hit or on destruction, so each arrow is
            // handled at most once.
            arrow.Collided -= HandleArrowCollided;
            arrow.Destroyed -= HandleArrowDestroyed;

            if (RPGUtils.IsAllowedToDoDamage(m_playerCharacter, character))
            {
                DoDamageToCharacter(character);
                ApplyStunEffect(character);
            }
        }

        private void HandleArrowDestroyed(RainOfArrowsProjectile arrow)
        {
            arrow.Collided -= HandleArrowCollided;
            arrow.Destroyed -= HandleArrowDestroyed;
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
            // Both rolls are 0 to 99. An m_chanceToStun of 30 passes 30 of 100 rolls, and a
            // StunResistance of 40 then lets only rolls from 41 to 99 through, which is 59 of 100.
            int chanceRoll = UnityEngine.Random.Range(0, 100);
            int statusResistanceTest = UnityEngine.Random.Range(0, 100);

            if (chanceRoll < m_chanceToStun && statusResistanceTest > enemyCharacter.Stats.StunResistance)
            {
                OverrideSkillEffects overrideSkillEffects = enemyCharacter.GetComponent<OverrideSkillEffects>();
                CombatVisualEffect overrideStunEffect = overrideSkillEffects != null ? overrideSkillEffects.RainOfArrowsStunEffect : null;
                // A per-enemy override from OverrideSkillEffects wins; otherwise the fallback
                // effect from OnCreate is used.
                CombatVisualEffect stunEffect = overrideStunEffect != null ? overrideStunEffect : m_fallbackStunEffect;
                // The StunStatus is added on demand, so targets need not carry one beforehand.
                StunStatus stunStatus = enemyCharacter.GetOrAddComponent<StunStatus>();
                stunStatus.OnApplyEffect(m_playerCharacter, stunEffect, m_stunDuration);
            }
        }
    }
}
