/*
 * Turns the player's shield into a damaging weapon for one animation. OnInit finds the shield's
 * ShieldStatus on the current class. OnAnimationStart attaches this skill's damage solver and hit
 * effect to the shield, and OnAnimationEnd detaches both and ends the skill. While the solver is
 * attached, each shield hit is computed as magical skill damage from m_damage and shakes the
 * camera.
 */
using UnityEngine;

namespace Beldavik.Skills.Warrior
{
   [CreateAssetMenu (fileName = "New Shieldbash Rank", menuName = "Brightmoor Games/Skills/Warrior/Shieldbash")]
   public class Shieldbash : SkillInstance
   {
      [SerializeField][MinValue (0)] private int m_damage;
      [SerializeField] private GameObject m_hitEffectPrefab = null;

      private ShieldStatus m_shield;
      private CombatVisualEffect m_hitEffect;

      public override bool CanBeAborted { get { return false; } }

      public override void OnCreate() {
         m_hitEffect = CombatUtils.InstantiateVisualEffect(m_hitEffectPrefab);
      }

      protected override void OnCleanup() {
         CombatUtils.DestroyVisualEffect(m_hitEffect);
      }

      protected override void OnInit(Skill skill) {
         PlayerController player = PlayerController.GetInstance();
         PlayerClass playerClass = player.CurrentClass;
         // Stays null when the class has no shield model or the model lacks ShieldStatus. In that
         // case the animation hooks do nothing, but the skill still expires at animation end.
         m_shield = playerClass.shieldModel != null ? playerClass.shieldModel.GetComponent<ShieldStatus>() : null;
      }

      public override void OnAnimationStart() {
         if (m_shield != null) {
            m_shield.CustomDamageSolver += CalculateSustainedDamage;
            m_shield.OverrideCharacterHitEffect = m_hitEffect;
         }
      }

      public override void OnAnimationEnd() {
         if (m_shield != null) {
            m_shield.CustomDamageSolver -= CalculateSustainedDamage;
            m_shield.OverrideCharacterHitEffect = null;
         }
         Expire();
      }

      /// <summary>
      /// Invoked through the shield's CustomDamageSolver; the attacker and defender come from the
      /// shield, and only the base damage comes from this skill.
      /// </summary>
      private void CalculateSustainedDamage(Character defender, Character attacker, out int damageDone, out bool isCritical) {
         RPGUtils.CalculateSkillDamage(defender, attacker, AttackType.Magical, m_damage, null, 0, out damageDone, out isCritical);
         Camera.main.SendMessage("OnCameraShake", "SwordShake", SendMessageOptions.DontRequireReceiver);
      }

      public override SkillInstance Clone() {
         return Clone<Shieldbash>();
      }

      public override bool CopyTo(SkillInstance destination) {
         Shieldbash destinationSkill = destination as Shieldbash;
         if (destinationSkill != null) {
            destinationSkill.m_damage = m_damage;
            destinationSkill.m_hitEffectPrefab = m_hitEffectPrefab;
            return true;
         }

         return false;
      }
   }
}
