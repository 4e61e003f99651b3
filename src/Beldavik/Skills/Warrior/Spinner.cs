/*
 * Makes the player's swords deal a fixed amount of magical skill damage for one animation. OnInit
 * resolves the right and left SwordStatus from the current class's weapon models. OnAnimationStart
 * attaches this skill's damage solver, hit effect and trails to each sword found. OnAnimationEnd
 * detaches them and ends the skill.
 */
using UnityEngine;

namespace Beldavik.Skills.Warrior
{
   [CreateAssetMenu (fileName = "New Spinner Rank", menuName = "Brightmoor Games/Skills/Warrior/Spinner")]
   public class Spinner : SkillInstance
   {
      [SerializeField][MinValue (0)] private int m_damage;
      [SerializeField] private GameObject m_hitEffectPrefab = null;

      private SwordStatus m_rightHandSword;
      private SwordStatus m_leftHandSword;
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
         m_rightHandSword = playerClass.weaponModels.Count > 0 ? playerClass.weaponModels[0].GetComponent<SwordStatus>() : null;
         // Weapon model 0 is taken as the right hand and model 1 as the left. Either stays null
         // when missing, and the animation hooks then skip it.
         m_leftHandSword = playerClass.weaponModels.Count > 1 ? playerClass.weaponModels[1].GetComponent<SwordStatus>() : null;
      }

      public override void OnAnimationStart() {
         if (m_rightHandSword != null) {
            m_rightHandSword.CustomDamageSolver += CalculateSustainedDamage;
            m_rightHandSword.OverrideCharacterHitEffect = m_hitEffect;
            m_rightHandSword.ShowTrails = true;
         }
         if (m_leftHandSword != null) {
            m_leftHandSword.CustomDamageSolver += CalculateSustainedDamage;
            m_leftHandSword.OverrideCharacterHitEffect = m_hitEffect;
            m_leftHandSword.ShowTrails = true;
         }
      }

      public override void OnAnimationEnd() {
         if (m_rightHandSword != null) {
            m_rightHandSword.CustomDamageSolver -= CalculateSustainedDamage;
            m_rightHandSword.OverrideCharacterHitEffect = null;
            m_rightHandSword.ShowTrails = false;
         }
         if (m_leftHandSword != null) {
            // Removing the solver ends this skill's part in sword damage; if it were left
            // attached, later sword hits would keep calling it.
            m_leftHandSword.CustomDamageSolver -= CalculateSustainedDamage;
            m_leftHandSword.OverrideCharacterHitEffect = null;
            m_leftHandSword.ShowTrails = false;
         }
         Expire();
      }

      /// <summary>
      /// The hit info is not used; each hit passes base m_damage through the magical skill formula,
      /// whichever sword lands it.
      /// </summary>
      private void CalculateSustainedDamage(Character defender, Character attacker, AttackHitInfo hitInfo, out int damageDone, out bool isCritical) {
         RPGUtils.CalculateSkillDamage(defender, attacker, AttackType.Magical, m_damage, null, 0, out damageDone, out isCritical);
      }

      public override SkillInstance Clone() {
         return Clone<Spinner>();
      }

      /// <summary>
      /// Copies the inspector settings only and returns false for a destination of another type.
      /// </summary>
      public override bool CopyTo(SkillInstance destination) {
         Spinner destinationSkill = destination as Spinner;
         if (destinationSkill != null) {
            destinationSkill.m_damage = m_damage;
            destinationSkill.m_hitEffectPrefab = m_hitEffectPrefab;
            return true;
         }

         return false;
      }
   }
}
