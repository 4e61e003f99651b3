/*
 * An instant mage skill rank that tries to set a burn on the player's current combat target and
 * then ends at once, with no direct hit. The burn's total damage is a percentage of the target's
 * maximum health, spread per second over m_burnDuration. It is gated by the same chance and
 * fire-resistance rolls BurnDown uses. The fallback effect is created in OnCreate and destroyed in
 * OnCleanup.
 */
using UnityEngine;

namespace Beldavik.Skills.Mage
{
    [CreateAssetMenu(fileName = "New DeepBurn Rank", menuName = "Brightforge Studio/Skills/Mage/Deep Burn")]
    public class DeepBurn : SkillInstance
    {
        // Inspector Variables
        [SerializeField] [Range(0, 100)] [Tooltip("A percentage of the enemy's maximum health.")]
        private int m_damage;
        
        [SerializeField] [MinValue(0)]
        private float m_burnDuration;
        
        [SerializeField][Range(0, 100)]
        private int m_chanceToBurn;

        [SerializeField] [Tooltip("This is the effect used if the target doesn't have an OverrideSkillEffects component.")]
        private GameObject m_fallbackBurnEffectPrefab;

        // Cache
        private Character m_playerCharacter;
        private CombatController m_playerCombatController;
        private CombatVisualEffect m_fallbackBurnEffect;
        
        public override bool CanBeAborted
        {
            get
            {
                return false;
            }
        }
        
        public override void OnCreate()
        {
			// This expects the PlayerController object to also carry CombatController and
			// Character components.
			var controller = PlayerController.GetInstance();
            m_playerCombatController = controller.GetComponent<CombatController>();
            m_playerCharacter = controller.GetComponent<Character>();
            m_fallbackBurnEffect = CombatUtils.InstantiateVisualEffect(m_fallbackBurnEffectPrefab);
        }
        
        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_fallbackBurnEffect);
        }
        
        /// <summary>
        /// Expire runs whether or not a target exists, so casting with no target still ends the
        /// skill right away.
        /// </summary>
        public override void OnExecute()
        {
            var enemyCharacter = m_playerCombatController.CurrentTarget;

            if (enemyCharacter != null)
                ApplyBurningEffect(enemyCharacter);

            Expire();
        }
        
        public override SkillInstance Clone()
        {
            return Clone<DeepBurn>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            DeepBurn deepBurn = destination as DeepBurn;
            
            if(deepBurn != null)
            {
                deepBurn.m_damage = m_damage;
                deepBurn.m_burnDuration = m_burnDuration;
                deepBurn.m_chanceToBurn = m_chanceToBurn;
                deepBurn.m_fallbackBurnEffectPrefab = m_fallbackBurnEffectPrefab;
                
                return true;
            }
            
            return false;
        }
        
        private void ApplyBurningEffect(Character enemyCharacter)
        {
            int addDoTPercentage = Random.Range(0, 100);
            int resistBurning = Random.Range(0, 100);

            // Burning needs the chance roll below m_chanceToBurn and the resistance roll above the
            // target's FireResistance, each drawn from 0 to 99.
            if (addDoTPercentage < m_chanceToBurn && resistBurning > enemyCharacter.Stats.FireResistance)
            {
                OverrideSkillEffects skillEffects = enemyCharacter.GetComponent<OverrideSkillEffects>();
                // The target's DeepBurnEffect override wins when present, otherwise the shared
                // fallback is used.
                CombatVisualEffect overrideEffect = skillEffects != null ? skillEffects.DeepBurnEffect : null;
                CombatVisualEffect deepBurnEffect = overrideEffect != null ? overrideEffect : m_fallbackBurnEffect;

                // Determine the damage to apply each second
                int totalDamage = (int)(m_damage / 100f * enemyCharacter.Stats.MaxHealth);
                // For example, m_damage 10, MaxHealth 500 and duration 4 give a total of 50, then
                // 50 / 4 = 12.5, which truncates to 12 per second.
                int damagePerSecond = (int)(totalDamage / m_burnDuration);

                // Add a DoT component to the enemy and set the effect
                var component = enemyCharacter.GetOrAddComponent<BurnStatus>();
                // An existing BurnStatus on the target is reused rather than a second one being
                // added.
                component.OnApplyEffect(enemyCharacter, m_playerCharacter, damagePerSecond, m_burnDuration, deepBurnEffect);
            }
        }
    }
}
