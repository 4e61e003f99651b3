/*
 * Holds one runtime instance for each of nine skill effect prefabs. All are created through
 * CombatUtils when the component wakes and released through the same helper when it is destroyed.
 * The instances live as long as this component, and the properties hand them out read-only;
 * nothing here plays them.
 */
using UnityEngine;

namespace Beldavik.Skills
{
    public class OverrideSkillEffects : MonoBehaviour
    {
        /// <summary>
        /// Prefabs are assigned in the inspector and read only once, in Awake, so swapping one
        /// later does not change the instance already created.
        /// </summary>
        [SerializeField] private GameObject m_heavySmashStunEffectPrefab = null;
        [SerializeField] private GameObject m_iceShotEffectPrefab = null;
        [SerializeField] private GameObject m_poisonShotEffectPrefab = null;
        [SerializeField] private GameObject m_shackleStunEffectPrefab = null;
        [SerializeField] private GameObject m_rainOfArrowsStunEffectPrefab = null;
        [SerializeField] private GameObject m_deepBurnEffectPrefab = null;
        [SerializeField] private GameObject m_burnDownEffectPrefab = null;
        [SerializeField] private GameObject m_skyOnFireStunEffectPrefab = null;
        [SerializeField] private GameObject m_precisionShotStunEffectPrefab = null;

        /// <summary>
        /// Each field pairs with the prefab field of the same name and is filled only in Awake, so
        /// reading a property before Awake runs gives null.
        /// </summary>
        private CombatVisualEffect m_heavySmashStunEffect;
        private CombatVisualEffect m_iceShotEffect;
        private CombatVisualEffect m_poisonShotEffect;
        private CombatVisualEffect m_shackleStunEffect;
        private CombatVisualEffect m_rainOfArrowsStunEffect;
        private CombatVisualEffect m_deepBurnEffect;
        private CombatVisualEffect m_burnDownEffect;
        private CombatVisualEffect m_skyOnFireStunEffect;
        private CombatVisualEffect m_precisionShotStunEffect;

        /// <summary>
        /// Getters return the stored instance itself, so every caller works on the same effect
        /// object.
        /// </summary>
        public CombatVisualEffect HeavySmashStunEffect { get { return m_heavySmashStunEffect; } }
        public CombatVisualEffect IceShotEffect { get { return m_iceShotEffect; } }
        public CombatVisualEffect PoisonShotEffect { get { return m_poisonShotEffect; } }
        public CombatVisualEffect ShackleStunEffect { get { return m_shackleStunEffect; } }
        public CombatVisualEffect RainOfArrowsStunEffect { get { return m_rainOfArrowsStunEffect; } }
        public CombatVisualEffect DeepBurnEffect { get { return m_deepBurnEffect; } }
        public CombatVisualEffect BurnDownEffect { get { return m_burnDownEffect; } }
        public CombatVisualEffect SkyOnFireStunEffect { get { return m_skyOnFireStunEffect; } }
        public CombatVisualEffect PrecisionShotStunEffect { get { return m_precisionShotStunEffect; } }

        /// <summary>
        /// Each prefab passes through CombatUtils.InstantiateVisualEffect in turn; what an
        /// unassigned prefab yields depends on that helper.
        /// </summary>
        private void Awake()
        {
            m_heavySmashStunEffect = CombatUtils.InstantiateVisualEffect(m_heavySmashStunEffectPrefab);
            m_iceShotEffect = CombatUtils.InstantiateVisualEffect(m_iceShotEffectPrefab);
            m_poisonShotEffect = CombatUtils.InstantiateVisualEffect(m_poisonShotEffectPrefab);
            m_shackleStunEffect = CombatUtils.InstantiateVisualEffect(m_shackleStunEffectPrefab);
            m_rainOfArrowsStunEffect = CombatUtils.InstantiateVisualEffect(m_rainOfArrowsStunEffectPrefab);
            m_deepBurnEffect = CombatUtils.InstantiateVisualEffect(m_deepBurnEffectPrefab);
            m_burnDownEffect = CombatUtils.InstantiateVisualEffect(m_burnDownEffectPrefab);
            m_skyOnFireStunEffect = CombatUtils.InstantiateVisualEffect(m_skyOnFireStunEffectPrefab);
            m_precisionShotStunEffect = CombatUtils.InstantiateVisualEffect(m_precisionShotStunEffectPrefab);
        }

        /// <summary>
        /// Mirrors Awake one for one; adding an effect needs a prefab field, an instance field, a
        /// property and a line in both methods.
        /// </summary>
        private void OnDestroy()
        {
            CombatUtils.DestroyVisualEffect(m_heavySmashStunEffect);
            CombatUtils.DestroyVisualEffect(m_iceShotEffect);
            CombatUtils.DestroyVisualEffect(m_poisonShotEffect);
            CombatUtils.DestroyVisualEffect(m_shackleStunEffect);
            CombatUtils.DestroyVisualEffect(m_rainOfArrowsStunEffect);
            CombatUtils.DestroyVisualEffect(m_deepBurnEffect);
            CombatUtils.DestroyVisualEffect(m_burnDownEffect);
            CombatUtils.DestroyVisualEffect(m_skyOnFireStunEffect);
            CombatUtils.DestroyVisualEffect(m_precisionShotStunEffect);
        }
    }
}
