using ProtoBuf;

/// <summary>
/// A PowerBuff of which only AttackPower is set; its subclasses are the skills' buffs.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(CourageBuff))]
[ProtoInclude(11, typeof(BraveBuff))]
public class AttackPowerBuff : PowerBuff
{
	public AttackPowerBuff() { }
	public AttackPowerBuff(Skill skill) : base(skill) { }
	public AttackPowerBuff(Skill skill, float duration) : base(skill, duration) { }
	public AttackPowerBuff(UsableItem item) : base(item) { }
	public AttackPowerBuff(UsableItem item, float duration) : base(item, duration) { }
}
