/*
 * A buff that adds its serialized amount to the character's DamageMultiplier when applied and
 * subtracts the same amount when removed.
 */
using UnityEngine;
using ProtoBuf;

[ProtoContract]
public class DamageMultiplierBuff : Buff 
{
	/// <summary>
	/// Serialized as protobuf field 1. Apply and Remove both read it, so changing it in between
	/// leaves the stat off: apply 0.5, set 0.2, remove gives a net +0.3.
	/// </summary>
	[ProtoMember(1)]
	private float m_damageMultiplier;
	
	public float DamageMultiplier
	{
		get { return m_damageMultiplier; }
		set { m_damageMultiplier = value; }
	}
	
	public DamageMultiplierBuff() { }
	public DamageMultiplierBuff(Skill skill) : base(skill) { }
	public DamageMultiplierBuff(Skill skill, float duration) : base(skill, duration) { }
	public DamageMultiplierBuff(UsableItem item) : base(item) { }
	public DamageMultiplierBuff(UsableItem item, float duration) : base(item, duration) { }
	
	public override void Apply(CharacterStats characterStats)
	{	
		characterStats.DamageMultiplier += m_damageMultiplier;
	}
	
	public override void Remove(CharacterStats characterStats)
	{
		characterStats.DamageMultiplier -= m_damageMultiplier;
	}
}
