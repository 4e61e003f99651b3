/*
 * A buff with four flat integer bonuses that it adds to the matching CharacterStats values on
 * Apply and subtracts on Remove. A matched Apply and Remove pair therefore leaves the stats
 * unchanged. The ProtoInclude attributes register four subtypes so protobuf-net can serialize them
 * through this base type.
 */
using UnityEngine;
using ProtoBuf;

/// <summary>
/// Subtype tags 10 to 13 share one number space with the member fields 1 to 4, so they must stay
/// distinct from them. They must also stay fixed once data is stored.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(ArmorBuff))]
[ProtoInclude(11, typeof(AttackPowerBuff))]
[ProtoInclude(12, typeof(SpellPowerBuff))]
[ProtoInclude(13, typeof(MagicResistanceBuff))]
public class PowerBuff : Buff 
{
	[ProtoMember(1)]
	private int m_attackPower;
	[ProtoMember(2)]
	private int m_spellPower;
	[ProtoMember(3)]
	private int m_armor;
	[ProtoMember(4)]
	private int m_magicResistance;
	
	public int AttackPower
	{
		get { return m_attackPower; }
		set { m_attackPower = value; }
	}
	public int SpellPower
	{
		get { return m_spellPower; }
		set { m_spellPower = value; }
	}
	public int Armor
	{
		get { return m_armor; }
		set { m_armor = value; }
	}
	public int MagicResistance
	{
		get { return m_magicResistance; }
		set { m_magicResistance = value; }
	}
	
	public PowerBuff() { }
	public PowerBuff(Skill skill) : base(skill) { }
	public PowerBuff(Skill skill, float duration) : base(skill, duration) { }
	public PowerBuff(UsableItem item) : base(item) { }
	public PowerBuff(UsableItem item, float duration) : base(item, duration) { }
	
	/// <summary>
	/// For example, with AttackPower 5 and Armor -2, Apply raises attack power by 5 and lowers
	/// armor by 2, and Remove undoes both.
	/// </summary>
	public override void Apply(CharacterStats characterStats)
	{	
		characterStats.AttackPower += m_attackPower;
		characterStats.SpellPower += m_spellPower;
		characterStats.Armor += m_armor;
		characterStats.MagicResistance += m_magicResistance;
	}
	
	public override void Remove(CharacterStats characterStats)
	{
		characterStats.AttackPower -= m_attackPower;
		characterStats.SpellPower -= m_spellPower;
		characterStats.Armor -= m_armor;
		characterStats.MagicResistance -= m_magicResistance;
	}
}
