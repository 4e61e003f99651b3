/*
 * Defines a mage buff skill rank whose buff carries a spell-power bonus and lasts for the skill's
 * Duration. CreateBuff reuses a FaithBuff the mage already holds when there is one. OnInitBuff
 * then resets that buff and fills it from this rank's values. CopyTo carries the bonus across to
 * another Faith rank.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beldavik.Skills
{
    [CreateAssetMenu(fileName = "New Faith Rank", menuName = "Brightforge Studio/Skills/Mage/Faith")]
    public class Faith : BuffSpell
    {
        [Header("Buff")]
        [SerializeField][MinValue(0)]
        private int m_spellPowerBonus;
        
        protected override Buff CreateBuff(Skill skill)
        {
            // If the mage already holds a FaithBuff, it is returned and passed to OnInitBuff, so a
            // recast reinitializes the held buff instead of building a second one.
            var faith = ClassManager.Mage.GetBuff<FaithBuff>();

            if (faith != null)
                return faith;

            return new FaithBuff(skill, Duration);
        }

        protected override void OnInitBuff(Buff buff)
        {
            var faith = buff as FaithBuff;
            // Reset runs before the fields are assigned, so nothing Reset changes can overwrite
            // the values set below.
            faith.Reset();

            faith.SpellPower = m_spellPowerBonus;
            faith.Duration = Duration;
            faith.HideInUI = false;
            faith.CanBeSaved = true;
        }

        public override SkillInstance Clone()
        {
            return Clone<Faith>();
        }

        public override bool CopyTo(SkillInstance destination)
        {
            // The base copy must succeed first. A destination that is not a Faith still gets the
            // base fields, but the method reports false.
            bool success = base.CopyTo(destination);

            if (success)
            {
                Faith faith = destination as Faith;

                if (faith != null)
                {
                    faith.m_spellPowerBonus = m_spellPowerBonus;
                    success = true;
                }
                else
                {
                    success = false;
                }
            }

            return success;
        }
	}
}
