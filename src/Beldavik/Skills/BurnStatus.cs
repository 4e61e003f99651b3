/*
 * Deals damage over time to the character it is attached to and shows a burning particle effect
 * while the burn lasts. OnApplyEffect clears any running burn and skips dead targets and zero
 * damage. It then starts the particle effect and the ApplyBurn coroutine, which deals one damage
 * tick per second and clears the active flag and the effect when it ends. OnRemoveEffect stops the
 * coroutine and the effect early, and it also runs when the character's health is depleted.
 */
using System.Collections;
using UnityEngine;

namespace Beldavik.Skills
{
    public class BurnStatus : MonoBehaviour
    {
        private PooledParticleEffect m_particleEffect;
        private Character m_character;
        private bool m_isActive;

        public bool IsActive { get { return m_isActive; } }

        void Awake()
        {
            m_character = this.GetComponent<Character>();
            if (m_character != null)
            {
                m_character.HealthDepleted += HandleCharacterDead;
            }
        }

        void OnDestroy()
        {
            if (m_particleEffect != null)
            {
                m_particleEffect.Stop();
                m_particleEffect = null;
            }
        }

        private void HandleCharacterDead(Character character)
        {
            OnRemoveEffect();
        }

        public void OnApplyEffect(Character enemyCharacter, Character playerCharacter, int damagePerSecond, float duration, CombatVisualEffect burnEffect)
        {
            // Removing first means a new burn replaces the old one, so two damage coroutines never
            // run side by side.
            OnRemoveEffect();

            // avoid applying burn effect to dead enemies.
            if (m_character.Health <= 0)
            {
                return;
            }

            if (damagePerSecond <= 0)
            {
                Debug.LogWarning("Burn damage is ZERO! Aborting.");
                return;
            }

            if (burnEffect != null)
            {
                m_particleEffect = burnEffect.Play(this.transform, true);

                if (m_particleEffect != null)
                {
                    // The effect's own duration is one second longer than the burn; the coroutine
                    // stops it explicitly when the burn ends.
                    m_particleEffect.Duration = duration + 1.0f;
                    m_particleEffect.Play();
                }
            }

            StartCoroutine(ApplyBurn(enemyCharacter, playerCharacter, damagePerSecond, duration));
        }

        public void OnRemoveEffect()
        {
            if (m_isActive)
            {
                StopAllCoroutines();

                m_isActive = false;

                if (m_particleEffect != null)
                {
                    m_particleEffect.Stop();
                    m_particleEffect = null;
                }
            }
        }

        private IEnumerator ApplyBurn(Character enemyCharacter, Character playerCharacter, int damagePerSecond, float duration)
        {
            // Counts whole seconds. With a duration of 2.5 the loop runs at elapsed 0, 1 and 2, so
            // three ticks are dealt, and the first one lands immediately.
            int elapsedTime = 0;

            m_isActive = true;

            // The loop also stops as soon as the target is destroyed or its health reaches zero.
            while (enemyCharacter != null && enemyCharacter.Health > 0 && elapsedTime < duration)
            {
                int damageDone = 0;

                RPGUtils.CalculateStatusEffectDamage(enemyCharacter, playerCharacter, StatusEffect.Burning, damagePerSecond, out damageDone);
                DamagePopupManager.ShowStandard(enemyCharacter.transform, damageDone, isCritical: false);

                yield return new WaitForSeconds(1.0f);

                ++elapsedTime;
            }

            m_isActive = false;

            if (m_particleEffect != null)
            {
                m_particleEffect.Stop();
                m_particleEffect = null;
            }
        }
    }
}
