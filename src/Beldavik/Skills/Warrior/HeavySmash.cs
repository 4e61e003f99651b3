/*
 * Drives a melee smash that raises the player's damage for the length of its animation and stuns
 * nearby enemies on impact. OnInit finds the current class's sword components and primes a
 * reusable damage buff. OnAnimationStart adds the buff and points the swords at this skill's hit
 * effect. OnAnimationEnd restores the swords, expires the buff and ends the skill. OnExecute plays
 * a ground impact effect, rolls a stun for each enemy in range that the player may harm, and
 * shakes the camera. OnCreate has to run first, since later steps use the buff and effects it
 * builds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beldavik.Skills.Warrior
{
   [CreateAssetMenu (fileName = "New HeavySmash Rank", menuName = "Brightmoor Games/Skills/Warrior/Heavy Smash")]
   public class HeavySmash : SkillInstance
   {
      /// <summary>
      /// Percentage; OnInit divides it by 100, so 150 becomes a 1.5 damage multiplier.
      /// </summary>
      [SerializeField][MinValue (0)] private int m_damageMultiplier;
      [SerializeField][MinValue (0)] private float m_stunDuration;
      /// <summary>
      /// Percent chance per enemy to attempt a stun; 0 never stuns and 100 always passes this roll.
      /// </summary>
      [SerializeField][Range (0, 100)] private int m_chanceToStun;
      [SerializeField][MinValue (0)] private float m_stunRadius;
      [SerializeField] private LayerMask m_enemyMask = 0;
      [SerializeField]
      [Tooltip ("This is the effect used if the target doesn't have an OverrideSkillEffects component.")]
      private GameObject m_fallbackStunEffectPrefab = null;
      [SerializeField] private GameObject m_hitEffectPrefab = null;
      [SerializeField] private GameObject m_groundImpactEffectPrefab = null;
      [SerializeField] private Vector3 m_groundImpactOffset;

      private Character m_playerCharacter;
      private SwordStatus m_rightHandSword;
      private SwordStatus m_leftHandSword;
      private DamageMultiplierBuff m_damageBuff;
      private CombatVisualEffect m_fallbackStunEffect;
      private CombatVisualEffect m_hitEffect;
      private CombatVisualEffect m_groundImpactEffect;

      public override bool CanBeAborted { get { return false; } }

      public override void OnCreate() {
         PlayerController player = PlayerController.GetInstance();
         m_playerCharacter = player.GetComponent<Character>();
         // One buff object is created here and reused on every cast; OnInit re-primes it and
         // OnAnimationEnd expires it.
         m_damageBuff = new DamageMultiplierBuff();
         m_damageBuff.HideInUI = true;
         m_damageBuff.CanBeSaved = false;
         m_fallbackStunEffect = CombatUtils.InstantiateVisualEffect(m_fallbackStunEffectPrefab);
         m_hitEffect = CombatUtils.InstantiateVisualEffect(m_hitEffectPrefab);
         m_groundImpactEffect = CombatUtils.InstantiateVisualEffect(m_groundImpactEffectPrefab);
      }

      protected override void OnCleanup() {
         CombatUtils.DestroyVisualEffect(m_fallbackStunEffect);
         CombatUtils.DestroyVisualEffect(m_hitEffect);
         CombatUtils.DestroyVisualEffect(m_groundImpactEffect);
      }

      protected override void OnInit(Skill skill) {
         PlayerController player = PlayerController.GetInstance();
         PlayerClass playerClass = player.CurrentClass;
         // Weapon model 0 is treated as the right-hand sword and model 1 as the left. With a
         // single weapon model only the right-hand sword is set, and either one stays null when
         // its model has no SwordStatus.
         m_rightHandSword = playerClass.weaponModels.Count > 0 ? playerClass.weaponModels[0].GetComponent<SwordStatus>() : null;
         m_leftHandSword = playerClass.weaponModels.Count > 1 ? playerClass.weaponModels[1].GetComponent<SwordStatus>() : null;
         m_damageBuff.DamageMultiplier = m_damageMultiplier / 100.0f;
         m_damageBuff.Reset();
      }

      public override void OnAnimationStart() {
         m_playerCharacter.AddBuff(m_damageBuff);
         if (m_rightHandSword != null) {
            m_rightHandSword.OverrideCharacterHitEffect = m_hitEffect;
            m_rightHandSword.ShowTrails = true;
         }
         if (m_leftHandSword != null) {
            m_leftHandSword.OverrideCharacterHitEffect = m_hitEffect;
            m_leftHandSword.ShowTrails = true;
         }
      }

      public override void OnAnimationEnd() {
         if (m_rightHandSword != null) {
            m_rightHandSword.OverrideCharacterHitEffect = null;
            m_rightHandSword.ShowTrails = false;
         }
         if (m_leftHandSword != null) {
            m_leftHandSword.OverrideCharacterHitEffect = null;
            m_leftHandSword.ShowTrails = false;
         }
         // The damage buff added in OnAnimationStart is expired here, which ties the bonus to the
         // animation.
         m_damageBuff.Expire();
         Expire();
      }

      public override void OnExecute() {
         PlayerController player = PlayerController.GetInstance();
         if (m_groundImpactEffect != null) {
            m_groundImpactEffect.Play(player.transform.TransformPoint(m_groundImpactOffset));
         }

         StunEnemiesAround();

         Camera.main.SendMessage("OnCameraShake", "GroundShake", SendMessageOptions.DontRequireReceiver);
      }


      private void StunEnemiesAround() {
         PlayerController player = PlayerController.GetInstance();
         Collider[] colliders = Physics.OverlapSphere(player.transform.position, m_stunRadius, m_enemyMask.value);
         // A character can own several hitbox colliders inside the sphere; the set gives each
         // character a single stun roll.
         HashSet<Character> rolledCharacters = new HashSet<Character>();
         for (int i = 0; i < colliders.Length; ++i) {
            CharacterHitbox hitbox = colliders[i].GetComponent<CharacterHitbox>();
            Character enemyCharacter = hitbox.Character;
            // Add sits last in the condition, so a character is recorded only after passing the
            // null and permission checks, and a repeat Add returns false.
            if (enemyCharacter != null && RPGUtils.IsAllowedToDoDamage(m_playerCharacter, enemyCharacter) && rolledCharacters.Add(enemyCharacter)) {
               StunEnemy(enemyCharacter);
            }
         }
      }

      private void StunEnemy(Character enemyCharacter) {
         // Both rolls use integer Random.Range, which yields 0 to 99. With m_chanceToStun at 30,
         // rolls 0 to 29 pass (30%). With StunResistance at 50, resist must be 51 to 99 (49%), so
         // both succeed together about 15% of the time. A resistance of 99 or more can never be
         // beaten.
         int chance = UnityEngine.Random.Range(0, 100);
         int resist = UnityEngine.Random.Range(0, 100);
         if (chance < m_chanceToStun && resist > enemyCharacter.Stats.StunResistance) {
            OverrideSkillEffects overrideEffects = enemyCharacter.GetComponent<OverrideSkillEffects>();
            // A per-enemy HeavySmashStunEffect takes precedence; otherwise the shared fallback
            // effect is used.
            CombatVisualEffect stunEffect = (overrideEffects != null && overrideEffects.HeavySmashStunEffect != null)
                                                   ? overrideEffects.HeavySmashStunEffect
                                                   : m_fallbackStunEffect;
            // Reuses a StunStatus already on the enemy or adds one, and gives it the player as
            // source along with the chosen effect and duration.
            StunStatus stunStatus = Utility.GetOrAddComponent<StunStatus>(enemyCharacter);
            stunStatus.OnApplyEffect(m_playerCharacter, stunEffect, m_stunDuration);
         }
      }

      public override SkillInstance Clone() {
         return Clone<HeavySmash>();
      }

      /// <summary>
      /// Copies the inspector settings only and returns false when the destination is not a
      /// HeavySmash.
      /// </summary>
      public override bool CopyTo(SkillInstance destination) {
         HeavySmash destinationSkill = destination as HeavySmash;
         if (destinationSkill != null) {
            destinationSkill.m_damageMultiplier = m_damageMultiplier;
            destinationSkill.m_stunDuration = m_stunDuration;
            destinationSkill.m_chanceToStun = m_chanceToStun;
            destinationSkill.m_stunRadius = m_stunRadius;
            destinationSkill.m_enemyMask = m_enemyMask;
            destinationSkill.m_fallbackStunEffectPrefab = m_fallbackStunEffectPrefab;
            destinationSkill.m_hitEffectPrefab = m_hitEffectPrefab;
            destinationSkill.m_groundImpactEffectPrefab = m_groundImpactEffectPrefab;
            destinationSkill.m_groundImpactOffset = m_groundImpactOffset;
            return true;
         }

         return false;
      }
   }
}
