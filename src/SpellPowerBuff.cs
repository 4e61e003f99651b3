using ProtoBuf;

/// <summary>
/// A PowerBuff of which only SpellPower is set; its subclasses are the skills' buffs.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(FaithBuff))]
public class SpellPowerBuff : PowerBuff
{
	public SpellPowerBuff() { }
	public SpellPowerBuff(Skill skill) : base(skill) { }
	public SpellPowerBuff(Skill skill, float duration) : base(skill, duration) { }
	public SpellPowerBuff(UsableItem item) : base(item) { }
	public SpellPowerBuff(UsableItem item, float duration) : base(item, duration) { }
}
