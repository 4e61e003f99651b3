using ProtoBuf;

/// <summary>
/// The warrior's Life And Death buff: every hit the character lands heals it by LifeOnHit.
/// </summary>
[ProtoContract]
public class LifeAndDeathBuff : Buff
{
	[ProtoMember(1)]
	private int m_lifeOnHit;

	public int LifeOnHit
	{
		get { return m_lifeOnHit; }
		set { m_lifeOnHit = value; }
	}

	public LifeAndDeathBuff() { }
	public LifeAndDeathBuff(Skill skill, float duration) : base(skill, duration) { }

	public override void Apply(CharacterStats characterStats)
	{
		characterStats.LifeOnHit += m_lifeOnHit;
	}

	public override void Remove(CharacterStats characterStats)
	{
		characterStats.LifeOnHit -= m_lifeOnHit;
	}
}
