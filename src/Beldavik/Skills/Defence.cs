/*
 * Warrior skill rank that grants armor. CreateBuff returns the warrior's existing DefenceBuff if
 * there is one, or else a new one. OnInitBuff then resets that buff and writes this rank's armor
 * bonus and duration into it.
 */
namespace Beldavik.Skills
{
	using UnityEngine;

	[CreateAssetMenu(fileName = "New Defence Rank", menuName = "Example Studio/Skills/Warrior/Defence")]
	public class Defence : BuffSpell
	{
		[Header("Buff")]
		[SerializeField]
		[MinValue(0)]
		private int m_armorBonus;

		protected override Buff CreateBuff (Skill skill)
		{
			// An existing buff is returned as it is, so a recast does not build a second
			// DefenceBuff for the warrior.
			DefenceBuff buff = ClassManager.Warrior.GetBuff<DefenceBuff>();
			if(buff != null)
			{
				return buff;
			}
			return new DefenceBuff (skill, Duration);
		}
		
		protected override void OnInitBuff (Buff buff)
		{
			DefenceBuff b = buff as DefenceBuff;
			b.Reset ();
			b.Armor = m_armorBonus;
			b.Duration = Duration;
			b.HideInUI = false;
			b.CanBeSaved = true;
		}

		public override SkillInstance Clone ()
		{
			return Clone<Defence>();
		}

		public override bool CopyTo (SkillInstance destination)
		{
			// The armor bonus is copied only after the base copy succeeds and the target is a
			// Defence; any other target returns false.
			bool cloned = base.CopyTo (destination);
			if(cloned)
			{
				Defence destinationSpell = destination as Defence;
				if(destinationSpell != null)
				{
					destinationSpell.m_armorBonus = m_armorBonus;
					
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
