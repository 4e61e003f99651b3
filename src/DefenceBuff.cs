/*
 * A distinct buff type over ArmorBuff with no state of its own; each constructor forwards the
 * skill or item, and any duration, to the base.
 */
using UnityEngine;
using ProtoBuf;

[ProtoContract]
public class DefenceBuff : ArmorBuff 
{
	public DefenceBuff() { }
	public DefenceBuff(Skill skill) : base(skill) { }
	public DefenceBuff(Skill skill, float duration) : base(skill, duration) { }
	public DefenceBuff(UsableItem item) : base(item) { }
	public DefenceBuff(UsableItem item, float duration) : base(item, duration) { }
}
