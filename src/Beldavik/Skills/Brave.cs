/*
 * Defines a ranger buff skill asset that grants an attack power bonus for a set duration.
 * CreateBuff hands back the ranger's existing Brave buff when there is one, and OnInitBuff then
 * resets it and writes this rank's bonus and duration.
 */
using UnityEngine;
namespace Beldavik.Skills
{
    [CreateAssetMenuAttribute(fileName = "New Brave Rank", menuName = "PelroRa/Skills/Ranger/Brave")]
    public class Brave : BuffSpell
    {
        #region Private fields

        /// <summary>
        /// The attack bonus.
        /// </summary>
        [Header("Buff"), SerializeField, MinValue(0)]
        private int m_attackPowerBonus;
        #endregion
        #region Protected methods
        protected override Buff CreateBuff(Skill skill)
        {
            BraveBuff buff = ClassManager.Ranger.GetBuff<BraveBuff>();
            if (buff != null)
            {
                return buff;
            }
            return new BraveBuff(skill, Duration);
        }

        protected override void OnInitBuff(Buff buff)
        {
            BraveBuff modifierBuff = buff as BraveBuff;
            // Resetting first clears values left from an earlier cast, so a reused buff carries
            // only this rank's bonus and duration.
            modifierBuff.Reset();
            modifierBuff.AttackPower = m_attackPowerBonus;
            modifierBuff.Duration = Duration;
            modifierBuff.HideInUI = false;
            modifierBuff.CanBeSaved = true;
        }
        #endregion
        #region Public methods
        public override SkillInstance Clone()
        {
            return Clone<Brave>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            // The bonus is copied only when the base copy succeeds and the destination is a Brave;
            // otherwise the method returns false.
            bool result = base.CopyTo(destination);
            if (result)
            {
                Brave destinationSkill = destination as Brave;

                if (destinationSkill != null)
                {
                    destinationSkill.m_attackPowerBonus = m_attackPowerBonus;
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        #endregion
    }
}
