/*
 * Magic resistance buff for the Mage class. CreateBuff returns the Mage's existing ProtectionBuff
 * when there is one and builds a new one only otherwise. OnInitBuff resets whichever buff it gets
 * and sets its resistance, duration, UI and save flags, so a reused buff takes this rank's values.
 */
using UnityEngine;

namespace Beldavik.Skills
{
    [CreateAssetMenu( fileName = "New Protection Rank", menuName = "PelroRa/Skills/Mage/Protection" )]
    public class Protection : BuffSpell
    {
		[MinValue( 0 ), SerializeField, Header( "Buff" )]
		private int m_magicResistanceBonus = 0;

		protected override Buff CreateBuff( Skill skill )
		{
			ProtectionBuff buff = ClassManager.Mage.GetBuff<ProtectionBuff>();
			if( buff != null )
				return buff;

			return new ProtectionBuff( skill, Duration );
		}

		protected override void OnInitBuff( Buff buff )
		{
			ProtectionBuff protectionBuff = buff as ProtectionBuff;
			protectionBuff.Reset();

			protectionBuff.MagicResistance = m_magicResistanceBonus;
			protectionBuff.Duration = Duration;

			protectionBuff.HideInUI = false;
			protectionBuff.CanBeSaved = true;
		}

		public override SkillInstance Clone() { return Clone<Protection>(); }

		public override bool CopyTo( SkillInstance destination )
		{
			// The bonus is copied only when the base copy succeeded and the destination is a
			// Protection.
			bool copied = base.CopyTo( destination );
			if( copied )
			{
				Protection target = destination as Protection;
				if( target != null )
				{
					target.m_magicResistanceBonus = m_magicResistanceBonus;

					copied = true;
				}
				else { copied = false; }
			}

			return copied;
		}
	}
}
