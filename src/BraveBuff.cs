using ProtoBuf;

/// <summary>
/// The ranger's Brave buff; all fields and Apply/Remove behaviour come from AttackPowerBuff.
/// </summary>
[ProtoContract]
public class BraveBuff : AttackPowerBuff
{
	public BraveBuff() { }
	public BraveBuff(Skill skill) : base(skill) { }
	public BraveBuff(Skill skill, float duration) : base(skill, duration) { }
	public BraveBuff(UsableItem item) : base(item) { }
	public BraveBuff(UsableItem item, float duration) : base(item, duration) { }
}
