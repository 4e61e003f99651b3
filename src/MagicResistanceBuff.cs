using ProtoBuf;

/// <summary>
/// A PowerBuff of which only MagicResistance is set; its subclasses are the skills' buffs.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(ProtectionBuff))]
public class MagicResistanceBuff : PowerBuff
{
	public MagicResistanceBuff() { }
	public MagicResistanceBuff(Skill skill) : base(skill) { }
	public MagicResistanceBuff(Skill skill, float duration) : base(skill, duration) { }
	public MagicResistanceBuff(UsableItem item) : base(item) { }
	public MagicResistanceBuff(UsableItem item, float duration) : base(item, duration) { }
}
