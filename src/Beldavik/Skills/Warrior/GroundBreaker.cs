/*
 * Runs a one-shot ground strike for the player. On execute it shakes the camera and plays an
 * impact effect in front of the player, then relies on a collision helper on that effect to report
 * each character it touches. Each reported character the player may harm takes magical skill
 * damage and is knocked down from the player's position. If the player has no target yet, that
 * character becomes the target. The skill expires when the impact effect expires, or at once when
 * no impact effect exists. OnCreate has to run before OnExecute, because it caches the player
 * components and effect instances used later.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Skills.Warrior
{
   [CreateAssetMenu (fileName = "New GroundBreaker Rank", menuName = "Brightmoor Games/Skills/Warrior/Ground Breaker")]
   public class GroundBreaker : SkillInstance
   {
      [SerializeField][MinValue (1)] private int m_damage;
      [SerializeField][MinValue (0)] private float m_knockDownDuration;
      [SerializeField] private GameObject m_hitEffectPrefab = null;
      [SerializeField] private GameObject m_groundImpactEffectPrefab = null;
      /// <summary>
      /// Offset in the player's local space; for example (0, 0, 2) places the impact two units
      /// ahead of the player, whichever way they face.
      /// </summary>
      [SerializeField] private Vector3 m_groundImpactOffset;

      private Character m_playerCharacter;
      private CombatController m_playerCombatController;
      private CombatVisualEffect m_hitEffect;
      private CombatVisualEffect m_groundImpactEffect;

      public override bool CanBeAborted { get { return false; } }

      public override void OnCreate() {
         PlayerController player = PlayerController.GetInstance();
         m_playerCharacter = player.GetComponent<Character>();
         m_playerCombatController = player.GetComponent<CombatController>();
         m_hitEffect = CombatUtils.InstantiateVisualEffect(m_hitEffectPrefab);
         m_groundImpactEffect = CombatUtils.InstantiateVisualEffect(m_groundImpactEffectPrefab);
      }


      protected override void OnCleanup() {
         CombatUtils.DestroyVisualEffect(m_hitEffect);
         CombatUtils.DestroyVisualEffect(m_groundImpactEffect);
      }

      public override void OnExecute() {
         PlayerController player = PlayerController.GetInstance();
         Camera.main.SendMessage("OnCameraShake", "GroundShake", SendMessageOptions.DontRequireReceiver);
         if (m_groundImpactEffect != null) {
            // The position comes from the player transform but the rotation comes from the combat
            // controller's transform, so the effect's facing follows the combat controller.
            PooledParticleEffect impactEffect = m_groundImpactEffect.Play(player.transform.TransformPoint(m_groundImpactOffset),
                                                                          m_playerCombatController.transform.rotation);
            GroundBreakerCollisionHelper collisionHelper = impactEffect.GetComponent<GroundBreakerCollisionHelper>();
            if (collisionHelper != null) {
               // Handlers are attached only when the spawned effect carries the helper, and they
               // stay attached until the effect's Expired event fires.
               impactEffect.Expired += HandleImpactEffectExpired;
               collisionHelper.Collided += HandleImpactEffectCollision;
            }
         }
         else {
            // With no impact effect there is nothing to wait for, so the skill ends immediately.
            Expire();
         }
      }

      public override SkillInstance Clone() {
         return Clone<GroundBreaker>();
      }

      /// <summary>
      /// Copies only the inspector settings; the cached player components and effect instances on
      /// the destination are left as they are. Returns false when the destination is not a
      /// GroundBreaker.
      /// </summary>
      public override bool CopyTo(SkillInstance destination) {
         GroundBreaker destinationSkill = destination as GroundBreaker;
         if (destinationSkill != null) {
            destinationSkill.m_damage = m_damage;
            destinationSkill.m_knockDownDuration = m_knockDownDuration;
            destinationSkill.m_hitEffectPrefab = m_hitEffectPrefab;
            destinationSkill.m_groundImpactEffectPrefab = m_groundImpactEffectPrefab;
            destinationSkill.m_groundImpactOffset = m_groundImpactOffset;
            return true;
         }

         return false;
      }

      private void HandleImpactEffectExpired(PooledParticleEffect impactEffect) {
         GroundBreakerCollisionHelper collisionHelper = impactEffect.GetComponent<GroundBreakerCollisionHelper>();
         // Detaches both handlers before ending the skill, so the effect object stops calling into
         // this instance once it has expired.
         collisionHelper.Collided -= HandleImpactEffectCollision;
         impactEffect.Expired -= HandleImpactEffectExpired;
         Expire();
      }

      private void HandleImpactEffectCollision(Character character) {
         if (RPGUtils.IsAllowedToDoDamage(m_playerCharacter, character)) {
            DoDamageToCharacter(character);
            ApplyKnockDownStatus(character);
            // An existing target is kept; the first character hit becomes the target only when the
            // player has none.
            if (m_playerCombatController.CurrentTarget == null) {
               m_playerCombatController.CurrentTarget = character;
            }
         }
      }

      private void DoDamageToCharacter(Character enemyCharacter) {
         int damageDone = 0;
         bool isCritical = false;

         // m_damage is passed as the base of a magical skill hit. The calculation returns the
         // final amount and whether it was critical, and the popup shows both.
         RPGUtils.CalculateSkillDamage(enemyCharacter, m_playerCharacter, AttackType.Magical, m_damage, null, 0, out damageDone, out isCritical);
         DamagePopupManager.ShowStandard(enemyCharacter.transform, damageDone, isCritical);
      }

      private void ApplyKnockDownStatus(Character enemyCharacter) {
         // Reuses a KnockDownStatus already on the enemy or adds one, passing the player's
         // position as the origin of the knock-down.
         KnockDownStatus knockDownStatus = Utility.GetOrAddComponent<KnockDownStatus>(enemyCharacter);
         knockDownStatus.OnApplyEffect(m_playerCharacter, m_knockDownDuration, m_playerCharacter.transform.position);
      }
   }
}
