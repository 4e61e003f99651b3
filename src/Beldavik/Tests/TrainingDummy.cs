/*
 * A target dummy that registers itself with the player's CombatController while the player is in
 * sight and shows status effects through animator parameters. When its Character's health is
 * depleted, it plays a death animation, waits m_resurectDelay seconds, then returns to its start
 * pose and is healed. Awake captures the player and the start transform, so
 * PlayerController.GetInstance must already return the player by then. m_isPlayerInSight is shared
 * between the sight callbacks and Resurect, so the dummy registers again only if the player is
 * still in sight.
 */
using UnityEngine;
using System.Collections;

namespace Beldavik.Tests {
    public class TrainingDummy : MonoBehaviour, IStatusEffectHandler {
        [UnityEngine.SerializeField]
        private Animator m_animator;
        [UnityEngine.SerializeField]
        private Character m_character;
        [UnityEngine.SerializeField]
        private Renderer m_renderer;
        [UnityEngine.SerializeField]
        private Material m_normalMaterial;
        [UnityEngine.SerializeField]
        private Material m_combatMaterial;
        [UnityEngine.SerializeField]
        private float m_resurectDelay;

        private Character m_playerCharacter;
        private CombatController m_playerCombatController;
        private Vector3 m_startPosition;
        private Quaternion m_startRotation;
        private bool m_isPlayerInSight;

        private void Awake() {
            PlayerController player = PlayerController.GetInstance();
            m_startPosition = transform.position;
            m_startRotation = transform.rotation;
            m_isPlayerInSight = false;

            m_playerCombatController = player.GetComponent<CombatController>();
            m_playerCharacter = player.GetComponent<Character>();

            m_character.HealthDepleted += delegate (Character obj) {
                OnDead();
            };
        }

        public void OnPlayerInSight() {
            m_isPlayerInSight = true;
            m_playerCombatController.OnRegisterEnemy(m_character);
        }

        public void OnPlayerOutOfSight() {
            m_isPlayerInSight = false;
            m_playerCombatController.OnUnregisterEnemy(m_character);
        }

        private void OnIsPlayerTarget() {
            m_renderer.sharedMaterial = m_combatMaterial;
        }

        private void OnIsNotPlayerTarget() {
            m_renderer.sharedMaterial = m_normalMaterial;
        }

        private void OnDead() {
            // While dead, the dummy uses the Default layer and no tag; Resurect restores Enemy for
            // both.
            gameObject.layer = LayerMask.NameToLayer("Default");
            gameObject.tag = "Untagged";
            m_animator.SetTrigger("Die");
            m_renderer.sharedMaterial = m_normalMaterial;
            // Unregistered even while in sight; Resurect registers again only if m_isPlayerInSight
            // is still true.
            m_playerCombatController.OnUnregisterEnemy(m_character);

            StartCoroutine(Resurect());
        }

        private IEnumerator Resurect() {
            yield return new WaitForSeconds(m_resurectDelay);
            gameObject.layer = LayerMask.NameToLayer("Enemy");
            gameObject.tag = "Enemy";
            // Cleared here because OnKnockDownEnd leaves KnockDown set while health is zero.
            m_animator.SetBool("KnockDown", false);
            m_animator.SetTrigger("Resurect");

            transform.position = m_startPosition;
            transform.rotation = m_startRotation;

            Character character = GetComponent<Character>();
            // Heals by the full MaxHealth amount.
            character.Heal(character.Stats.MaxHealth);
            if(m_isPlayerInSight) {
                m_playerCombatController.OnRegisterEnemy(m_character);
            }
        }

        public bool OnStunBegin(Character attacker) {
            m_animator.SetBool("IsStunned", true);
            return true;
        }

        public void OnStunEnd() {
            m_animator.SetBool("IsStunned", false);
        }

        public bool OnSlowDownBegin(Character attacker, int percentage) {
            // A percentage of 30 gives speed 0.7. Values over 100 clamp to 0 (standing still), and
            // negative values clamp to the normal speed of 1.
            m_animator.speed = Mathf.Clamp(100 - percentage, 0, 100) / 100.0f;
            return true;
        }

        public void OnSlowDownEnd() {
            m_animator.speed = 1.0f;
        }

        public bool OnKnockDownBegin(Character attacker, Vector3 awayFrom) {
            m_animator.SetBool("KnockDown", true);
            return true;
        }

        public void OnKnockDownEnd() {
            //We do not immediately want to get up here. Resurrect function handles that part.
            if(m_character.Health > 0) {
                m_animator.SetBool("KnockDown", false);
            }
        }

        [ContextMenu("Damage Player")]
        private void DamagePlayer() {
            if(Application.isPlaying && m_playerCharacter != null) {
                // Deals a quarter of the player's MaxHealth using integer division, so 250 gives
                // 62.
                m_playerCharacter.TakeDamage(m_character, m_playerCharacter.Stats.MaxHealth / 4);
            }
        }

        [ContextMenu("Commit Suicide")]
        private void CommitSuicide() {
            if(Application.isPlaying) {
                // Damage equal to MaxHealth with no attacker, enough to deplete the dummy from
                // full health.
                m_character.TakeDamage(null, m_character.Stats.MaxHealth);
            }
        }
    }
}
