/*
 * A distinct buff type over SpellPowerBuff with no state of its own; each constructor forwards the
 * skill or item, and any duration, to the base.
 */
using UnityEngine;
using ProtoBuf;

[ProtoContract]
public class FaithBuff : SpellPowerBuff 
{
	public FaithBuff() { }
	public FaithBuff(Skill skill) : base(skill) { }
	public FaithBuff(Skill skill, float duration) : base(skill, duration) { }
	public FaithBuff(UsableItem item) : base(item) { }
	public FaithBuff(UsableItem item, float duration) : base(item, duration) { }
}
