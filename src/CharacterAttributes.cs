/*
 * Holds six integer character attributes that Unity serializes and shows in the inspector. The
 * public setters floor negative values at zero, and the copy constructor or Copy gives an
 * independent duplicate.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterAttributes 
{
	[SerializeField, MinValue(0f)]
	private int m_vitality;
	[SerializeField, MinValue(0f)]
	private int m_recovery;
	[SerializeField, MinValue(1f)]
	private int	m_strength = 1;
	[SerializeField, MinValue(1f)]
	private int m_magic = 1;
	[SerializeField, MinValue(1f)]
	private int m_dexterity = 1;
	[SerializeField, MinValue(1f)]
	private int m_defence = 1;
	
	/// <summary>
	/// Each setter stores Mathf.Max(value, 0), so assigning -3 stores 0 while 7 is kept as is.
	/// </summary>
	public int Strength { get { return m_strength; } set { m_strength = Mathf.Max(value, 0); } }
	public int Magic { get { return m_magic; } set { m_magic = Mathf.Max(value, 0); } }
	public int Dexterity { get { return m_dexterity; } set { m_dexterity = Mathf.Max(value, 0); } }
	public int Defence { get { return m_defence; } set { m_defence = Mathf.Max(value, 0); } }
	public int Vitality { get { return m_vitality; } set { m_vitality = Mathf.Max(value, 0); } }
	public int Recovery { get { return m_recovery; } set { m_recovery = Mathf.Max(value, 0); } }

	public CharacterAttributes()
	{
		m_strength = 1;
		m_magic = 1;
		m_defence = 1;
		m_dexterity = 1;
		m_vitality = 0;
		m_recovery = 0;
	}

	/// <summary>
	/// Reads the private fields of source directly, so a null source throws. All six fields are
	/// ints, so the new object shares no state with the original.
	/// </summary>
	public CharacterAttributes(CharacterAttributes source)
	{
		m_strength = source.m_strength;
		m_magic = source.m_magic;
		m_defence = source.m_defence;
		m_dexterity = source.m_dexterity;
		m_vitality = source.m_vitality;
		m_recovery = source.m_recovery;
    }

	public CharacterAttributes Copy()
	{
        return new CharacterAttributes(this);
    }
}
