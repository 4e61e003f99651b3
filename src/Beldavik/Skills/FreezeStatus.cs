/*
 * Freezes the character it is attached to for a set time. OnApplyEffect stops the animator,
 * disables the AI rig and head IK, swaps the skinned mesh materials for an ice material and
 * records what it changed, and OnRemoveEffect puts all of that back. While the freeze is active,
 * Update fades the aim IK weight to zero and ends the freeze once the duration has passed.
 * Applying a freeze removes an active stun or slow-down and suspends an active knock-down. Removal
 * runs on timeout, on health depletion and on destroy.
 */
using UnityEngine;
using Beldavik.Skills.Mage;

namespace Beldavik.Skills
{
    public class FreezeStatus : MonoBehaviour
    {
        private Character m_character;
        private RAIN.Core.AIRig m_aiRig;
        private Animator m_animator;
        private RootMotion.FinalIK.AimIK m_aimIK;
        private CreatureHeadIK m_creatureHeadIK;
        private SkinnedMeshRenderer[] m_renderers;
        private StunStatus m_stunStatus;
        private SlowDownStatus m_slowDownStatus;
        private KnockDownStatus m_knockDownStatus;

        // backup materials of all renderers
        private Material[][] m_oldMaterials;

        private float m_duration;
        private float m_startTime;
        private float m_originalAnimatorSpeed = 0.0f;
        private float m_originalAimWeight = 0.0f;
        private bool m_wasCreatureHeadIKActive = false;
        private bool m_isActive = false;
        /// <summary>
        /// Rate in weight units per second, so a weight of 1 reaches 0 after about 0.1 seconds.
        /// </summary>
        private float AIM_IK_SMOOTH = 10.0f;

        public bool IsActive { get { return m_isActive; } }

        void Awake()
        {
            m_character = this.GetComponent<Character>();
            if (m_character != null)
            {
                m_character.HealthDepleted += HandleCharacterDead;
            }

            m_stunStatus = this.GetComponent<StunStatus>();
            m_slowDownStatus = this.GetComponent<SlowDownStatus>();
            m_knockDownStatus = this.GetComponent<KnockDownStatus>();
            m_animator = this.GetComponentInChildren<Animator>();
            m_aiRig = this.GetComponentInChildren<RAIN.Core.AIRig>();
            m_aimIK = this.GetComponentInChildren<RootMotion.FinalIK.AimIK>();
            m_creatureHeadIK = this.GetComponentInChildren<CreatureHeadIK>();
            m_renderers = this.GetComponentsInChildren<SkinnedMeshRenderer>();
            m_isActive = false;
        }

        void OnDestroy()
        {
            OnRemoveEffect();
        }

        private void HandleCharacterDead(Character character)
        {
            OnRemoveEffect();
        }

        void Update()
        {
            if (m_isActive)
            {
                if (m_aimIK != null)
                {
                    // The aim weight is faded toward 0 and restored to m_originalAimWeight on
                    // removal.
                    m_aimIK.solver.IKPositionWeight = Mathf.MoveTowards(m_aimIK.solver.IKPositionWeight, 0.0f, AIM_IK_SMOOTH * TimeManager.deltaTime);
                }

                // With m_startTime 10 and m_duration 3, removal happens on the first Update after
                // time 13.
                if (TimeManager.time > m_startTime + m_duration)
                {
                    OnRemoveEffect();
                }
            }
        }

        public void OnApplyEffect(Material iceMaterial, float duration)
        {
            // Removing any current freeze first restores the real animator speed, aim weight and
            // materials, so the values captured below are never the frozen ones, such as speed 0
            // or the ice materials.
            OnRemoveEffect();

            // avoid applying freeze effect to dead enemies.
            if (m_character.Health <= 0)
            {
                return;
            }

            // Stun and slow-down are removed outright, while knock-down is only suspended so that
            // it can continue after the freeze.
            RemoveStunStatus();
            RemoveSlowDownStatus();
            SuspendKnockDownStatus();

            if (m_animator != null)
            {
                m_originalAnimatorSpeed = m_animator.speed;
                m_animator.speed = 0.0f;
            }

            if (m_aiRig != null)
            {
                m_aiRig.enabled = false;
            }

            if (m_creatureHeadIK != null)
            {
                // The previous state is restored on removal rather than forced on, so head IK that
                // was already off stays off.
                m_wasCreatureHeadIKActive = m_creatureHeadIK.IsActive;
                m_creatureHeadIK.IsActive = false;
            }

            if (m_aimIK != null)
            {
                m_originalAimWeight = m_aimIK.solver.IKPositionWeight;
            }

            ApplyIceMaterial(iceMaterial);

            // m_isActive is set last, so Update and OnRemoveEffect only ever act on a fully
            // applied freeze.
            m_duration = duration;
            m_startTime = TimeManager.time;
            m_isActive = true;
        }

        public void OnRemoveEffect()
        {
            if (m_isActive)
            {
                // Cleared first, so a repeated call, for example from OnDestroy after a timeout,
                // restores nothing twice.
                m_isActive = false;

                if (m_animator != null)
                {
                    m_animator.speed = m_originalAnimatorSpeed;
                }

                if (m_aiRig != null)
                {
                    m_aiRig.enabled = true;
                }

                if (m_creatureHeadIK != null)
                {
                    m_creatureHeadIK.IsActive = m_wasCreatureHeadIKActive;
                }

                if (m_aimIK != null)
                {
                    m_aimIK.solver.IKPositionWeight = m_originalAimWeight;
                }

                RestoreOldMaterials();
                ResumeKnockDownStatus();
            }
        }

        /// <summary>
        /// Looked up again when Awake found none, so a component added after Awake is still
        /// handled.
        /// </summary>
        private void RemoveStunStatus()
        {
            if (m_stunStatus == null)
            {
                m_stunStatus = this.GetComponent<StunStatus>();
            }

            if (m_stunStatus != null && m_stunStatus.IsActive)
            {
                m_stunStatus.OnRemoveEffect();
            }
        }

        private void RemoveSlowDownStatus()
        {
            if (m_slowDownStatus == null)
            {
                m_slowDownStatus = this.GetComponent<SlowDownStatus>();
            }

            if (m_slowDownStatus != null && m_slowDownStatus.IsActive)
            {
                m_slowDownStatus.OnRemoveEffect();
            }
        }

        private void SuspendKnockDownStatus()
        {
            if (m_knockDownStatus == null)
            {
                m_knockDownStatus = this.GetComponent<KnockDownStatus>();
            }

            if (m_knockDownStatus != null && m_knockDownStatus.IsActive)
            {
                m_knockDownStatus.OnSuspendEffect();
            }
        }

        private void ResumeKnockDownStatus()
        {
            if (m_knockDownStatus == null)
            {
                m_knockDownStatus = this.GetComponent<KnockDownStatus>();
            }

            // Resumes the knock-down only while it is still active.
            if (m_knockDownStatus != null && m_knockDownStatus.IsActive)
            {
                m_knockDownStatus.OnResumeEffect();
            }
        }

        private void ApplyIceMaterial(Material iceMaterial)
        {
            // One saved array per renderer, at the same index as in m_renderers, which
            // RestoreOldMaterials relies on.
            m_oldMaterials = new Material[m_renderers.Length][];

            for (int i = 0; i < m_renderers.Length; ++i)
            {
                m_oldMaterials[i] = m_renderers[i].sharedMaterials;

                // Same length as the renderer's material list, so every slot shows the ice
                // material, for example all three slots on a mesh with three materials.
                Material[] iceMaterials = new Material[m_oldMaterials[i].Length];

                for (int j = 0; j < iceMaterials.Length; ++j)
                {
                    iceMaterials[j] = iceMaterial;
                }

                m_renderers[i].sharedMaterials = iceMaterials;
            }
        }

        private void RestoreOldMaterials()
        {
            for (int i = 0; i < m_renderers.Length; ++i)
            {
                m_renderers[i].sharedMaterials = m_oldMaterials[i];
            }
        }
    }
}
