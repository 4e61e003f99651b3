using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Health, energy, stats, buffs and faction of one character. Health never goes below 0; a
/// character at 0 is dead, takes no more damage and does not regenerate until it is healed.
/// </summary>
public class Character : MonoBehaviour
{
    // Events...
    public event Action<Character> HealthDepleted;
    public event Action<Character, int> DamageTaken;

    // Fields...
    [SerializeField]
    private CharacterStats m_stats;
    [SerializeField]
    private Faction m_faction;

    private int m_health;
    private int m_energy;
    // The parts of a point regenerated so far; rates are points per second.
    private float m_healthRegenPart;
    private float m_energyRegenPart;
    private List<Buff> m_buffs = new List<Buff>();

    // Properties...
    public virtual ICharacterStats Stats
    {
        get { return m_stats; }
    }

    public Faction Faction
    {
        get { return m_faction; }
    }

    /// <summary>
    /// Kept between 0 and the stats' MaxHealth. Setting it raises no event.
    /// </summary>
    public virtual int Health
    {
        get { return m_health; }
        set { m_health = Mathf.Clamp(value, 0, Stats.MaxHealth); }
    }

    public virtual int Energy
    {
        get { return m_energy; }
    }

    public bool IsBlocking { get; set; }

    public bool AllowEnergyRegen { get; set; }

    // MonoBehaviour Methods...
    protected virtual void Awake()
    {
        m_health = Stats.MaxHealth;
        m_energy = Stats.MaxEnergy;
        AllowEnergyRegen = true;
    }

    protected virtual void Update()
    {
        float deltaTime = TimeManager.deltaTime;

        if (Health > 0)
        {
            Health += Regenerate(ref m_healthRegenPart, Stats.HealthRegenRate, Health < Stats.MaxHealth, deltaTime);
            RestoreEnergy(Regenerate(ref m_energyRegenPart, Stats.EnergyRegenRate, AllowEnergyRegen && Energy < Stats.MaxEnergy, deltaTime));
        }

        // A copy is walked, since a buff's Done handler may remove buffs.
        foreach (Buff buff in m_buffs.ToArray())
        {
            buff.Update(deltaTime);
            if (buff.IsExpired)
            {
                RemoveBuff(buff);
            }
        }
    }

    // Character Methods...
    /// <summary>
    /// Lowers health by the damage, to no less than 0, and raises DamageTaken; HealthDepleted
    /// follows when health reaches 0. The attacker may be null. A dead character is left alone.
    /// </summary>
    public virtual void TakeDamage(Character attacker, int damage)
    {
        if (Health <= 0)
        {
            return;
        }

        Health -= damage;

        if (DamageTaken != null)
        {
            DamageTaken(attacker, damage);
        }

        if (Health == 0 && HealthDepleted != null)
        {
            HealthDepleted(this);
        }
    }

    /// <summary>
    /// Raises health by the amount, up to MaxHealth. It also brings a dead character back.
    /// </summary>
    public virtual void Heal(int amount)
    {
        Health += amount;
    }

    public virtual void RestoreEnergy(int amount)
    {
        m_energy = Mathf.Clamp(m_energy + amount, 0, Stats.MaxEnergy);
    }

    /// <summary>
    /// Applies the buff to the stats and keeps it until it expires. A buff already held is not
    /// applied twice; resetting it is how it is renewed.
    /// </summary>
    public virtual void AddBuff(Buff buff)
    {
        if (!m_buffs.Contains(buff))
        {
            m_buffs.Add(buff);
            buff.Apply(Stats as CharacterStats);
        }
    }

    public virtual void RemoveBuff(Buff buff)
    {
        if (m_buffs.Remove(buff))
        {
            buff.Remove(Stats as CharacterStats);
        }
    }

    private static int Regenerate(ref float part, int rate, bool allowed, float deltaTime)
    {
        if (!allowed)
        {
            part = 0f;
            return 0;
        }

        part += rate * deltaTime;
        int whole = (int)part;
        part -= whole;
        return whole;
    }
}
