/*
 * Warrior skill rank that grants attack power. CreateBuff returns the warrior's existing
 * CourageBuff if there is one, or else a new one. OnInitBuff then resets that buff and writes this
 * rank's bonus and duration into it.
 */
namespace Beldavik.Skills
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "New Courage Rank", menuName = "Example Studio/Skills/Warrior/Courage")]
	public class Courage : BuffSpell
	{
		[Header("Buff")]
		[SerializeField]
		[MinValue(0)]
		private int m_attackPowerBonus;

		protected override Buff CreateBuff (Skill skill)
		{
			// An existing buff is returned as it is, so a recast does not build a second
			// CourageBuff for the warrior.
			CourageBuff buff = ClassManager.Warrior.GetBuff<CourageBuff>();
			if(buff != null)
			{
				return buff;
			}
			return new CourageBuff (skill, Duration);
		}

		protected override void OnInitBuff (Buff buff)
		{
			CourageBuff b = buff as CourageBuff;
			b.Reset ();
			b.AttackPower = m_attackPowerBonus;
			b.Duration = Duration;
			b.HideInUI = false;
			b.CanBeSaved = true;
		}

		public override SkillInstance Clone ()
		{
			return Clone<Courage>();
		}

		public override bool CopyTo (SkillInstance destination)
		{
			// The bonus is copied only after the base copy succeeds and the target is a Courage;
			// any other target returns false.
			bool cloned = base.CopyTo (destination);
			if(cloned)
			{
				Courage destinationSpell = destination as Courage;
				if(destinationSpell != null)
				{
					destinationSpell.m_attackPowerBonus = m_attackPowerBonus;
					
					cloned = true;
				}
				else
				{
					cloned = false;
				}
			}
			return cloned;
		}
	}
}
