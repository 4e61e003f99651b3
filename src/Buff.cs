using System;
using ProtoBuf;
using UnityEngine;

/// <summary>
/// A timed change to a character's stats, given by a skill or an item. The character that owns it
/// applies it when it is added, ticks it, and removes it from the stats once it has expired. A
/// duration of 0 or less never runs out: such a buff lasts until Expire is called. Buffs are saved
/// with protobuf-net (the player's class save data), each kind under its tag below.
/// </summary>
[ProtoContract]
[ProtoInclude(10, typeof(PowerBuff))]
[ProtoInclude(11, typeof(DamageMultiplierBuff))]
[ProtoInclude(12, typeof(DoubleXPBuff))]
[ProtoInclude(13, typeof(LifeAndDeathBuff))]
[ProtoInclude(14, typeof(DoubleGoldBuff))]
public abstract class Buff
{
    public event Action<Buff> Done;

    [ProtoMember(1)]
    private float m_duration;
    [ProtoMember(2)]
    private float m_elapsed;
    [ProtoMember(3)]
    private bool m_hideInUI;
    [ProtoMember(4)]
    private bool m_canBeSaved;
    private bool m_isExpired;
    private Sprite m_icon;

    public float Duration
    {
        get { return m_duration; }
        set { m_duration = value; }
    }

    public bool IsExpired
    {
        get { return m_isExpired; }
    }

    /// <summary>
    /// The share of the duration gone, from 0 to 1; 0 for a buff that never runs out.
    /// </summary>
    public float Progress
    {
        get { return m_duration > 0f ? Mathf.Clamp01(m_elapsed / m_duration) : 0f; }
    }

    /// <summary>
    /// The skill's or the item's icon.
    /// </summary>
    public Sprite Icon
    {
        get { return m_icon; }
    }

    public bool HideInUI
    {
        get { return m_hideInUI; }
        set { m_hideInUI = value; }
    }

    /// <summary>
    /// Whether the buff is kept with the class when the game is saved.
    /// </summary>
    public bool CanBeSaved
    {
        get { return m_canBeSaved; }
        set { m_canBeSaved = value; }
    }

    public Buff() { }

    public Buff(Skill skill)
    {
        m_icon = skill.Icon;
    }

    public Buff(Skill skill, float duration) : this(skill)
    {
        m_duration = duration;
    }

    public Buff(UsableItem item)
    {
        m_icon = item.inventoryIcon;
    }

    public Buff(UsableItem item, float duration) : this(item)
    {
        m_duration = duration;
    }

    public abstract void Apply(CharacterStats characterStats);

    public abstract void Remove(CharacterStats characterStats);

    /// <summary>
    /// Starts the duration again and makes an expired buff live again; its values stay as set.
    /// </summary>
    public void Reset()
    {
        m_elapsed = 0f;
        m_isExpired = false;
    }

    /// <summary>
    /// Ends the buff; Done is raised once, and the owner removes it from the stats.
    /// </summary>
    public void Expire()
    {
        if (!m_isExpired)
        {
            m_isExpired = true;
            if (Done != null)
            {
                Done(this);
            }
        }
    }

    public void Update(float deltaTime)
    {
        m_elapsed += deltaTime;
        if (m_duration > 0f && m_elapsed >= m_duration)
        {
            Expire();
        }
    }
}
