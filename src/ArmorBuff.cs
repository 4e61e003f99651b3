using ProtoBuf;

/// <summary>
/// A PowerBuff of which only Armor is set; its subclasses are the skills' buffs.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(DefenceBuff))]
public class ArmorBuff : PowerBuff
{
	public ArmorBuff() { }
	public ArmorBuff(Skill skill) : base(skill) { }
	public ArmorBuff(Skill skill, float duration) : base(skill, duration) { }
	public ArmorBuff(UsableItem item) : base(item) { }
	public ArmorBuff(UsableItem item, float duration) : base(item, duration) { }
}
