/*
 * Boosts the player's sword attacks for one animation. OnInit finds the right and left sword
 * components from the current class's weapon models and primes a reusable damage multiplier buff.
 * OnAnimationStart adds the buff, swaps both hit effects on each sword to this skill's impact
 * effect, listens for sword hits and shows trails. OnAnimationEnd reverts the sword changes,
 * expires the buff and ends the skill. Each sword collision with a character shakes the camera.
 */
using UnityEngine;

namespace Beldavik.Skills.Warrior
{
   [CreateAssetMenu (fileName = "New Slasher Rank", menuName = "Brightmoor Games/Skills/Warrior/Slasher")]
   public class Slasher : SkillInstance
   {
      /// <summary>
      /// Percentage with no minimum; OnInit divides it by 100, so 120 becomes a 1.2 multiplier.
      /// </summary>
      [SerializeField] private int m_damageMultiplier;
      [SerializeField] private GameObject m_hitImpactEffectPrefab = null;

      private DamageMultiplierBuff m_damageBuff;
      private Character m_playerCharacter;
      private SwordStatus m_rightHandSword;
      private SwordStatus m_leftHandSword;
      private CombatVisualEffect m_hitImpactEffect;

      public override bool CanBeAborted { get { return false; } }

      public override void OnCreate() {
         PlayerController player = PlayerController.GetInstance();
         m_playerCharacter = player.GetComponent<Character>();
         // Created once and reused on each cast; it is hidden from the UI and excluded from saves.
         m_damageBuff = new DamageMultiplierBuff();
         m_damageBuff.HideInUI = true;
         m_damageBuff.CanBeSaved = false;
         m_hitImpactEffect = CombatUtils.InstantiateVisualEffect(m_hitImpactEffectPrefab);
      }


      protected override void OnCleanup() {
         CombatUtils.DestroyVisualEffect(m_hitImpactEffect);
      }

      protected override void OnInit(Skill skill) {
         PlayerController player = PlayerController.GetInstance();

         PlayerClass playerClass = player.CurrentClass;
         m_rightHandSword = playerClass.weaponModels.Count > 0 ? playerClass.weaponModels[0].GetComponent<SwordStatus>() : null;
         // Model 0 is the right-hand sword and model 1 the left; with only one model the left
         // stays null.
         m_leftHandSword = playerClass.weaponModels.Count > 1 ? playerClass.weaponModels[1].GetComponent<SwordStatus>() : null;

         m_damageBuff.DamageMultiplier = m_damageMultiplier / 100.0f;
         m_damageBuff.Reset();
      }

      public override void OnAnimationStart() {
         Debug.Log("Start");
         m_playerCharacter.AddBuff(m_damageBuff);
         if (m_rightHandSword != null) {
            m_rightHandSword.OverrideCharacterHitEffect = m_hitImpactEffect;
            // Both the character hit effect and the generic hit effect are overridden with the
            // same impact effect.
            m_rightHandSword.OverrideGenericHitEffect = m_hitImpactEffect;
            m_rightHandSword.CollidedWithCharacter += HandleSwordCollidedWithCharacter;
            m_rightHandSword.ShowTrails = true;
         }
         if (m_leftHandSword != null) {
            m_leftHandSword.OverrideCharacterHitEffect = m_hitImpactEffect;
            m_leftHandSword.OverrideGenericHitEffect = m_hitImpactEffect;
            m_leftHandSword.CollidedWithCharacter += HandleSwordCollidedWithCharacter;
            m_leftHandSword.ShowTrails = true;
         }
      }

      public override void OnAnimationEnd() {
         Debug.Log("End");
         if (m_rightHandSword != null) {
            m_rightHandSword.OverrideCharacterHitEffect = null;
            m_rightHandSword.OverrideGenericHitEffect = null;
            // Each sword change made at animation start is undone here; a handler left attached
            // would keep shaking the camera on later sword hits.
            m_rightHandSword.CollidedWithCharacter -= HandleSwordCollidedWithCharacter;
            m_rightHandSword.ShowTrails = false;
         }
         if (m_leftHandSword != null) {
            m_leftHandSword.OverrideCharacterHitEffect = null;
            m_leftHandSword.OverrideGenericHitEffect = null;
            m_leftHandSword.CollidedWithCharacter -= HandleSwordCollidedWithCharacter;
            m_leftHandSword.ShowTrails = false;
         }
         m_damageBuff.Expire();
         Expire();
      }

      public override SkillInstance Clone() {
         return Clone<Slasher>();
      }

      /// <summary>
      /// Copies the inspector settings and reports whether the destination was a Slasher.
      /// </summary>
      public override bool CopyTo(SkillInstance destination) {
         Slasher destinationSkill = destination as Slasher;
         if (destinationSkill != null) {
            destinationSkill.m_damageMultiplier = m_damageMultiplier;
            destinationSkill.m_hitImpactEffectPrefab = m_hitImpactEffectPrefab;
         }

         return destinationSkill != null;
      }

      private void HandleSwordCollidedWithCharacter(GameObject other) {
         Camera.main.SendMessage("OnCameraShake", "SwordShake", SendMessageOptions.DontRequireReceiver);
      }
   }
}
