/*
 * Skill asset that instantly heals the player and restores energy when it executes, plays a visual
 * effect at an offset from the player and expires when its animation ends; it cannot be aborted.
 */
using UnityEngine;

namespace Beldavik.Skills.Mage
{
    [CreateAssetMenu(fileName = "New Healing Rank", menuName = "Game Studio/Skills/Mage/Healing Spell")]
    public class HealingSpell : SkillInstance
    {
        [SerializeField][MinValue(0)] private int m_healthRestore;
        [SerializeField][MinValue(0)] private int m_energyRestore;
        [SerializeField] private GameObject m_effectPrefab;
        [SerializeField] private Vector3 m_effectOffset;

        private Character m_playerCharacter;
        private CombatVisualEffect m_effect;

        public override bool CanBeAborted { get { return false; } }

        public override void OnCreate()
        {
            PlayerController playerController = PlayerController.GetInstance();

            m_playerCharacter = playerController.GetComponent<Character>();
            // The effect is instantiated once per skill instance in OnCreate and destroyed in
            // OnCleanup.
            m_effect = CombatUtils.InstantiateVisualEffect(m_effectPrefab);
        }

        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_effect);
        }

        public override void OnAnimationEnd()
        {
            Expire();
        }

        public override void OnExecute()
        {
            m_playerCharacter.Heal(m_healthRestore);
            m_playerCharacter.RestoreEnergy(m_energyRestore);

            if (m_effect != null)
            {
                m_effect.Play(m_playerCharacter.transform.TransformPoint(m_effectOffset));
            }
        }

        public override SkillInstance Clone()
        {
            return Clone<HealingSpell>();
        }

        /// <summary>
        /// Copies only the serialized settings; the player reference and the effect instance are
        /// not copied, because OnCreate is what sets them.
        /// </summary>
        public override bool CopyTo(SkillInstance destination)
        {
            HealingSpell healingSpell = destination as HealingSpell;

            if (healingSpell != null)
            {
                healingSpell.m_healthRestore = m_healthRestore;
                healingSpell.m_energyRestore = m_energyRestore;
                healingSpell.m_effectPrefab = m_effectPrefab;
                healingSpell.m_effectOffset = m_effectOffset;

                return true;
            }

            return false;
        }
    }
}
