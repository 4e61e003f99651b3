using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One of the player's classes: its stats, health and energy, buffs, skill slots, models and
/// equipment. Health and energy stay between 0 and the stats' maximum, and each change of them is
/// told through HealthChanged and EnergyChanged. A buff is applied to the class's stats while the
/// class holds it.
/// </summary>
[Serializable]
public class PlayerClass
{
    public event Action<PlayerClass> HealthChanged;
    public event Action<PlayerClass> EnergyChanged;

    [SerializeField]
    private PlayerClassType m_type;
    [SerializeField]
    private CharacterStats m_stats = new CharacterStats();
    [SerializeField]
    private Sprite m_icon;

    /// <summary>
    /// The class's avatar, shown while the class is played; the models in its hands (0 the right,
    /// 1 the left) and its shield.
    /// </summary>
    public GameObject model;
    public List<GameObject> weaponModels = new List<GameObject>();
    public GameObject shieldModel;

    /// <summary>
    /// The class's avatar's parts, and the controller that moves and animates it.
    /// </summary>
    public Beldavik.Customization.AvatarPrefabSettings avatarProperties;
    public PlayerController controller;

    /// <summary>
    /// The projectile a skill fires in place of the weapon's while its animation plays.
    /// </summary>
    [NonSerialized]
    public CombatProjectile overrideProjectile;

    /// <summary>
    /// The equipped skills by slot; SkillManager sizes the slots.
    /// </summary>
    [NonSerialized]
    public Skill[] skills;

    /// <summary>
    /// The usable items in the quick slots and the mount, as the class equips them.
    /// </summary>
    [NonSerialized]
    public UsableItem primaryUsable;
    [NonSerialized]
    public UsableItem secondaryUsable;
    [NonSerialized]
    public UsableItem mount;

    [NonSerialized]
    private EquipableItem[] m_equipment = new EquipableItem[(int)PlayerEquipSlotType.PrimaryUsable];
    [NonSerialized]
    private List<Buff> m_buffs = new List<Buff>();
    private int m_health;
    private int m_energy;

    public PlayerClassType Type
    {
        get { return m_type; }
    }

    public Sprite Icon
    {
        get { return m_icon; }
    }

    public ICharacterStats Stats
    {
        get { return m_stats; }
    }

    public int Health
    {
        get { return m_health; }
        set { SetValue(ref m_health, value, m_stats.MaxHealth, HealthChanged); }
    }

    public int Energy
    {
        get { return m_energy; }
        set { SetValue(ref m_energy, value, m_stats.MaxEnergy, EnergyChanged); }
    }

    /// <summary>
    /// The cap of the damage that armour and magic resistance take off, in percent.
    /// </summary>
    public int MaxDamageReduction
    {
        get { return RPGUtils.MAX_DAMAGE_REDUCTION; }
    }

    /// <summary>
    /// Puts the item in the equipment slot (null empties it); PlayerEquipUtils changes the stats.
    /// </summary>
    public void SetEquippedItem(PlayerEquipSlotType slot, EquipableItem item)
    {
        m_equipment[(int)slot] = item;
    }

    /// <summary>
    /// The item in an equipment slot, or null when the slot is empty.
    /// </summary>
    public EquipableItem GetEquippedItem(PlayerEquipSlotType slot)
    {
        return m_equipment[(int)slot];
    }

    /// <summary>
    /// The buffs the class holds.
    /// </summary>
    public Buff[] Buffs
    {
        get { return m_buffs.ToArray(); }
    }

    /// <summary>
    /// The buff of that kind the class holds, or null.
    /// </summary>
    public T GetBuff<T>() where T : Buff
    {
        foreach (Buff buff in m_buffs)
        {
            if (buff is T)
            {
                return (T)buff;
            }
        }

        return null;
    }

    /// <summary>
    /// Applies the buff to the class's stats; a buff already held is not applied twice.
    /// </summary>
    public void AddBuff(Buff buff)
    {
        if (!m_buffs.Contains(buff))
        {
            m_buffs.Add(buff);
            buff.Apply(m_stats);
        }
    }

    public void RemoveBuff(Buff buff)
    {
        if (m_buffs.Remove(buff))
        {
            buff.Remove(m_stats);
        }
    }

    /// <summary>
    /// Ticks the buffs and takes the expired ones off the stats.
    /// </summary>
    public void Update(float deltaTime)
    {
        foreach (Buff buff in m_buffs.ToArray())
        {
            buff.Update(deltaTime);
            if (buff.IsExpired)
            {
                RemoveBuff(buff);
            }
        }
    }

    private void SetValue(ref int field, int value, int max, Action<PlayerClass> changed)
    {
        value = Mathf.Clamp(value, 0, max);
        if (value != field)
        {
            field = value;
            if (changed != null)
            {
                changed(this);
            }
        }
    }
}
