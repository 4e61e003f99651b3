/*
 * Holds a character's numeric stats as Unity-serialized fields, exposed through properties whose
 * setters clamp every assigned value into an allowed range. Flat amounts are floored at 0, chance,
 * reduction and resistance values are held within 0 to 100, and the damage multiplier is floored
 * at 1. Values edited in the Inspector are written straight to the fields rather than through
 * these setters, and Reset returns every stat to its baseline.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterStats : ICharacterStats
{
	/// <summary>
	/// Flat amounts that cannot go below 0; code that assigns through the properties gets any
	/// negative replaced with 0.
	/// </summary>
	[SerializeField, MinValue(0f)] private int m_attackPower;
	[SerializeField, MinValue(0f)] private int m_attackSpeed;
	[SerializeField, MinValue(0f)] private int m_spellPower;

	[SerializeField, MinValue(0f)] private int m_maxHealth;
	[SerializeField, MinValue(0f)] private int m_maxEnergy;
	[SerializeField, MinValue(0f)] private int m_armor;
	[SerializeField, MinValue(0f)] private int m_magicResistance;
	[SerializeField, MinValue(0f)] private int m_healthRegenRate;
	[SerializeField, MinValue(0f)] private int m_energyRegenRate;
	[SerializeField, MinValue(0f)] private int m_lifeOnHit;

	[SerializeField] private IntRange m_physicalDamage;
	[SerializeField] private IntRange m_magicalDamage;
	[SerializeField, MinValue(0f)] private int m_fireDamage;
	[SerializeField, MinValue(0f)] private int m_iceDamage;
	[SerializeField, MinValue(0f)] private int m_earthDamage;
	[SerializeField, MinValue(0f)] private int m_lightningDamage;
	[SerializeField, MinValue(0f)] private int m_criticalDamage;
	/// <summary>
	/// Unity's Range attribute limits these to 0 to 100 in the Inspector, which matches the Clamp
	/// their setters use.
	/// </summary>
	[SerializeField, Range(0, 100)] private int m_criticalChance;
	[SerializeField, Range(0, 100)] private int m_staggerChance;

	[SerializeField, Range(0, 100)] private int m_blockReduction;
	[SerializeField, Range(0, 100)] private int m_fireResistance;
	[SerializeField, Range(0, 100)] private int m_iceResistance;
	[SerializeField, Range(0, 100)] private int m_earthResistance;
	[SerializeField, Range(0, 100)] private int m_lightningResistance;
	[SerializeField, Range(0, 100)] private int m_poisonResistance;
	[SerializeField, Range(0, 100)] private int m_stunResistance;
	[SerializeField, Range(0, 100)] private int m_staggerResistance;
	/// <summary>
	/// Initialized to 1 so a new instance starts at the setter's minimum rather than the default 0.
	/// </summary>
	[SerializeField, MinValue(1f)] private float m_damageMultiplier = 1;

	public int AttackPower
	{
		get => m_attackPower;
		// Mathf.Max(value, 0) replaces any negative with 0, e.g. -15 stores 0 and 15 stores 15;
		// every int setter from here through CriticalDamage uses this floor.
		set => m_attackPower = Mathf.Max(value, 0);
	}

	public int AttackSpeed
	{
		get => m_attackSpeed;
		set => m_attackSpeed = Mathf.Max(value, 0);
	}

	public int SpellPower
	{
		get => m_spellPower;
		set => m_spellPower = Mathf.Max(value, 0);
	}

	public int MaxHealth
	{
		get => m_maxHealth;
		set => m_maxHealth = Mathf.Max(value, 0);
	}

	public int MaxEnergy
	{
		get => m_maxEnergy;
		set => m_maxEnergy = Mathf.Max(value, 0);
	}

	public int Armor
	{
		get => m_armor;
		set => m_armor = Mathf.Max(value, 0);
	}

	public int MagicResistance
	{
		get => m_magicResistance;
		set => m_magicResistance = Mathf.Max(value, 0);
	}

	public int HealthRegenRate
	{
		get => m_healthRegenRate;
		set => m_healthRegenRate = Mathf.Max(value, 0);
	}

	public int EnergyRegenRate
	{
		get => m_energyRegenRate;
		set => m_energyRegenRate = Mathf.Max(value, 0);
	}

	public int LifeOnHit
	{
		get => m_lifeOnHit;
		set => m_lifeOnHit = Mathf.Max(value, 0);
	}

	public IntRange PhysicalDamage
	{
		get => m_physicalDamage;
		set
		{
			// Each bound is floored at 0 on its own and written into the existing field, e.g. an
			// incoming (-3, 5) stores (0, 5).
			m_physicalDamage.min = Mathf.Max(value.min, 0);
			m_physicalDamage.max = Mathf.Max(value.max, 0);
		}
	}

	public IntRange MagicalDamage
	{
		get => m_magicalDamage;
		set
		{
			m_magicalDamage.min = Mathf.Max(value.min, 0);
			m_magicalDamage.max = Mathf.Max(value.max, 0);
		}
	}

	public int FireDamage
	{
		get => m_fireDamage;
		set => m_fireDamage = Mathf.Max(value, 0);
	}

	public int IceDamage
	{
		get => m_iceDamage;
		set => m_iceDamage = Mathf.Max(value, 0);
	}

	public int EarthDamage
	{
		get => m_earthDamage;
		set => m_earthDamage = Mathf.Max(value, 0);
	}

	public int LightningDamage
	{
		get => m_lightningDamage;
		set => m_lightningDamage = Mathf.Max(value, 0);
	}

	public int CriticalDamage
	{
		get => m_criticalDamage;
		set => m_criticalDamage = Mathf.Max(value, 0);
	}

	public float DamageMultiplier
	{
		get => m_damageMultiplier;
		// Floored at 1 rather than 0, e.g. assigning 0.5 stores 1 and 1.5 stores 1.5.
		set => m_damageMultiplier = Mathf.Max(value, 1f);
	}

	public int CriticalChance
	{
		get => m_criticalChance;
		// Clamp keeps the value within 0 to 100, e.g. 130 stores 100 and -10 stores 0; the setters
		// below through StaggerResistance do the same.
		set => m_criticalChance = Mathf.Clamp(value, 0, 100);	}

	public int StaggerChance
	{
		get => m_staggerChance;
		set => m_staggerChance = Mathf.Clamp(value, 0, 100);
	}

	public int BlockReduction
	{
		get => m_blockReduction;
		set => m_blockReduction = Mathf.Clamp(value, 0, 100);
	}

	public int FireResistance
	{
		get => m_fireResistance;
		set => m_fireResistance = Mathf.Clamp(value, 0, 100);
	}

	public int IceResistance
	{
		get => m_iceResistance;
		set => m_iceResistance = Mathf.Clamp(value, 0, 100);
	}

	public int EarthResistance
	{
		get => m_earthResistance;
		set => m_earthResistance = Mathf.Clamp(value, 0, 100);
	}

	public int LightningResistance
	{
		get => m_lightningResistance;
		set => m_lightningResistance = Mathf.Clamp(value, 0, 100);
	}

	public int PoisonResistance
	{
		get => m_poisonResistance;
		set => m_poisonResistance = Mathf.Clamp(value, 0, 100);
	}

	public int StunResistance
	{
		get => m_stunResistance;
		set => m_stunResistance = Mathf.Clamp(value, 0, 100);
	}

	public int StaggerResistance
	{
		get => m_staggerResistance;
		set => m_staggerResistance = Mathf.Clamp(value, 0, 100);
	}

	/// <summary>
	/// Writes the baselines straight into the fields without going through the setters; each
	/// baseline already lies inside its setter's range.
	/// </summary>
	public void Reset()
	{
		m_attackPower = 0;
		m_attackSpeed = 0;
		m_spellPower = 0;

		m_maxHealth = 0;
		m_maxEnergy = 0;
		m_armor = 0;
		m_magicResistance = 0;
		m_healthRegenRate = 0;
		m_energyRegenRate = 0;
		m_lifeOnHit = 0;

		// Both damage ranges reset to 1 to 1, not 0, unlike every other flat amount.
		m_physicalDamage = new IntRange(1, 1);
		m_magicalDamage = new IntRange(1, 1);
		m_fireDamage = 0;
		m_iceDamage = 0;
		m_earthDamage = 0;
		m_lightningDamage = 0;
		m_criticalDamage = 0;
		m_criticalChance = 0;
		m_staggerChance = 0;
		// Reset to 1, the lowest value its setter allows.
		m_damageMultiplier = 1f;

		m_blockReduction = 0;
		m_fireResistance = 0;
		m_iceResistance = 0;
		m_earthResistance = 0;
		m_lightningResistance = 0;
		m_poisonResistance = 0;
		m_stunResistance = 0;
		m_staggerResistance = 0;
	}
}
