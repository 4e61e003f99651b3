/*
 * Grants the player a timed LifeAndDeathBuff that restores a share of max health on each hit. The
 * skill stays alive until that buff reports Done or the skill is aborted. OnInit reuses a
 * LifeAndDeathBuff the warrior class already holds, or builds a new one, then refreshes its values
 * and subscribes to Done. OnExecute plays the effect and adds the buff to the player.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Skills.Warrior
{
   [CreateAssetMenu (fileName = "New LifeAndDeath Rank", menuName = "Brightmoor Games/Skills/Warrior/Life And Death")]
   public class LifeAndDeath : SkillInstance
   {
      [SerializeField][Tooltip("A percentage of the max health that will be restored with each hit.")][Range (0, 100)] private int m_lifeRestore;
      [SerializeField][MinValue (0)] private float m_duration;

      [SerializeField] private GameObject m_effectPrefab = null;
      [SerializeField] private Vector3 m_effectOffset;

      private PlayerClassManager m_classManager;
      private Character m_playerCharacter;
      private CombatVisualEffect m_effect;
      private LifeAndDeathBuff m_buff;

      public override bool CanBeAborted { get { return true; } }

      public override void OnCreate() {
         PlayerController player = PlayerController.GetInstance();
         m_classManager = player.GetComponent<PlayerClassManager>();
         m_playerCharacter = player.GetComponent<Character>();
         m_effect = CombatUtils.InstantiateVisualEffect(m_effectPrefab);
      }

      protected override void OnCleanup() {
         CombatUtils.DestroyVisualEffect(m_effect);
         m_buff.Done -= HandleBuffDone;
      }

      protected override void OnInit(Skill skill) {
         if (m_buff == null) {
            m_buff = CreateLifeAndDeathBuff(skill);
         }

         m_buff.Reset();
         // Computed from max health at init time and truncated; for example, 10% of 455 max health
         // gives 45.5, which is stored as 45.
         m_buff.LifeOnHit = (int) ((m_lifeRestore / 100.0f) * m_playerCharacter.Stats.MaxHealth);
         m_buff.Duration = m_duration;
         m_buff.HideInUI = false;
         m_buff.CanBeSaved = true;
         // Each subscription here is matched by the removal in OnExpired.
         m_buff.Done += HandleBuffDone;
      }

      private LifeAndDeathBuff CreateLifeAndDeathBuff(Skill skill) {
         // Taking the buff the warrior class already holds means this skill drives that same
         // object rather than a separate one.
         LifeAndDeathBuff buff = m_classManager.Warrior.GetBuff<LifeAndDeathBuff>();
         if (buff != null) {
            return buff;
         }

         return new LifeAndDeathBuff(skill, m_duration);
      }

      public override void OnExecute() {
         if (m_effect != null) {
            m_effect.Play(m_playerCharacter.transform.TransformPoint(m_effectOffset));
         }
         m_playerCharacter.AddBuff(m_buff);
      }

      public override SkillInstance Clone() {
         return Clone<LifeAndDeath>();
      }

      public override bool CopyTo(SkillInstance destination) {
         LifeAndDeath destinationSkill = destination as LifeAndDeath;
         if (destinationSkill != null) {
            destinationSkill.m_lifeRestore = m_lifeRestore;
            destinationSkill.m_duration = m_duration;
            destinationSkill.m_effectPrefab = m_effectPrefab;
            destinationSkill.m_effectOffset = m_effectOffset;
            return true;
         }

         return false;
      }

      protected override void OnAbort() {
         // Aborting ends the buff early, takes it off the player, then ends the skill.
         m_buff.Expire();
         m_playerCharacter.RemoveBuff(m_buff);
         Expire();
      }

      protected override void OnExpired() {
         m_buff.Done -= HandleBuffDone;
      }

      private void HandleBuffDone(Buff buff) {
         Expire();
      }
   }
}
