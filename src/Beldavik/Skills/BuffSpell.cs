/*
 * Applies a buff to the player character as a skill. OnCreate finds the player's class manager and
 * character and builds the cast effect. OnInit creates the Buff once through the CreateBuff hook,
 * lets subclasses set it up in OnInitBuff and listens for its Done event. OnExecute plays the
 * effect at the player and adds the reset buff. The skill expires when the buff raises Done, or on
 * abort, which also expires the buff early. The Done handler is detached in its own handler, on
 * abort and on cleanup.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Skills
{
    public class BuffSpell : SkillInstance
    {
        [SerializeField][MinValue(0.0f)] private float m_duration;
        [SerializeField] private GameObject m_effectPrefab;
        [SerializeField] private Vector3 m_effectOffset;

        private PlayerClassManager m_classManager;
        private Character m_playerCharacter;
        private CombatVisualEffect m_effect;
        /// <summary>
        /// Created once and reused on later inits; OnExecute calls Reset on it before adding it, so
        /// a recast starts the buff fresh.
        /// </summary>
        private Buff m_buff;

        public override bool CanBeAborted { get { return true; } }
        protected float Duration { get { return m_duration; } }
        protected PlayerClassManager ClassManager { get { return m_classManager; } }

        public override void OnCreate()
        {
            PlayerController playerController = PlayerController.GetInstance();

            m_classManager = playerController.GetComponent<PlayerClassManager>();
            m_playerCharacter = playerController.GetComponent<Character>();
            m_effect = CombatUtils.InstantiateVisualEffect(m_effectPrefab);
        }

        /// <summary>
        /// Hook for subclasses; OnInit, OnExecute, OnAbort and OnCleanup all use whatever this
        /// returns, and the base returns null.
        /// </summary>
        protected virtual Buff CreateBuff(Skill skill)
        {
            return null;
        }

        protected override void OnCleanup()
        {
            CombatUtils.DestroyVisualEffect(m_effect);
            m_buff.Done -= HandleBuffDone;
        }

        protected override void OnInit(Skill skill)
        {
            if (m_buff == null)
            {
                m_buff = CreateBuff(skill);
            }

            OnInitBuff(m_buff);
            m_buff.Done += HandleBuffDone;
        }

        protected virtual void OnInitBuff(Buff buff)
        {
        }

        public override void OnExecute()
        {
            if (m_effect != null)
            {
                // The offset is in the player's local space, so TransformPoint places the effect
                // relative to the character's position and facing.
                m_effect.Play(m_playerCharacter.transform.TransformPoint(m_effectOffset));
            }

            m_buff.Reset();
            m_playerCharacter.AddBuff(m_buff);
        }

        public override SkillInstance Clone()
        {
            return Clone<BuffSpell>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            BuffSpell buffSpell = destination as BuffSpell;

            if (buffSpell != null)
            {
                buffSpell.m_duration = m_duration;
                buffSpell.m_effectPrefab = m_effectPrefab;
                buffSpell.m_effectOffset = m_effectOffset;

                return true;
            }

            return false;
        }

        protected override void OnAbort()
        {
            m_buff.Done -= HandleBuffDone;
            m_buff.Expire();

            Expire();
        }

        private void HandleBuffDone(Buff buff)
        {
            m_buff.Done -= HandleBuffDone;

            Expire();
        }
    }
}
