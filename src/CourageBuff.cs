/*
 * A distinct buff type over AttackPowerBuff with no state of its own; each constructor forwards
 * the skill or item, and any duration, to the base.
 */
using ProtoBuf;

[ProtoContract]
public class CourageBuff : AttackPowerBuff
{
	public CourageBuff() { }
	public CourageBuff(Skill skill) : base(skill) { }
	public CourageBuff(Skill skill, float duration) : base(skill, duration) { }
	public CourageBuff(UsableItem item) : base(item) { }
	public CourageBuff(UsableItem item, float duration) : base(item, duration) { }
}
