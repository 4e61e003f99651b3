using System;

/// <summary>
/// The player's character: a Character that gains experience and levels up. The experience needed
/// to reach a level grows with the square of the level: level 2 at 100, level 3 at 400, level 4
/// at 900, and so on. With a PlayerClassManager on the player, the stats, health, energy and buffs
/// are those of the current class.
/// </summary>
public class PlayerCharacter : Character, ILevelingCharacter, ILeveledCharacter
{
    private const int EXPERIENCE_FACTOR = 100;

    public event Action<ILevelingCharacter> XPChanged;

    private int m_level = 1;
    private int m_experience;
    private PlayerClassManager m_classManager;

    public override ICharacterStats Stats
    {
        get { return CurrentClass != null ? CurrentClass.Stats : base.Stats; }
    }

    public override int Health
    {
        get { return CurrentClass != null ? CurrentClass.Health : base.Health; }
        set
        {
            if (CurrentClass != null)
            {
                CurrentClass.Health = value;
            }
            else
            {
                base.Health = value;
            }
        }
    }

    public override int Energy
    {
        get { return CurrentClass != null ? CurrentClass.Energy : base.Energy; }
    }

    private PlayerClass CurrentClass
    {
        get { return m_classManager != null ? m_classManager.CurrentClass : null; }
    }

    public int Level
    {
        get { return m_level; }
    }

    public int Experience
    {
        get { return m_experience; }
    }

    public int PreviousLevelExperience
    {
        get { return GetLevelExperience(m_level); }
    }

    public int NextLevelExperience
    {
        get { return GetLevelExperience(m_level + 1); }
    }

    /// <summary>
    /// While set, every gain counts twice.
    /// </summary>
    public bool DoubleXP { get; set; }

    /// <summary>
    /// Adds the experience and goes up as many levels as it reaches.
    /// </summary>
    public void GainXP(int amount)
    {
        m_experience += DoubleXP ? amount * 2 : amount;

        while (m_experience >= NextLevelExperience)
        {
            ++m_level;
        }

        if (XPChanged != null)
        {
            XPChanged(this);
        }
    }

    /// <summary>
    /// Takes back the level and experience of a save.
    /// </summary>
    public void Restore(int level, int experience)
    {
        m_level = level;
        m_experience = experience;

        if (XPChanged != null)
        {
            XPChanged(this);
        }
    }

    public override void RestoreEnergy(int amount)
    {
        if (CurrentClass != null)
        {
            CurrentClass.Energy += amount;
        }
        else
        {
            base.RestoreEnergy(amount);
        }
    }

    public override void AddBuff(Buff buff)
    {
        if (CurrentClass != null)
        {
            CurrentClass.AddBuff(buff);
        }
        else
        {
            base.AddBuff(buff);
        }
    }

    public override void RemoveBuff(Buff buff)
    {
        if (CurrentClass != null)
        {
            CurrentClass.RemoveBuff(buff);
        }
        else
        {
            base.RemoveBuff(buff);
        }
    }

    protected override void Awake()
    {
        m_classManager = GetComponent<PlayerClassManager>();
        base.Awake();
    }

    protected override void Update()
    {
        base.Update();
        if (CurrentClass != null)
        {
            CurrentClass.Update(TimeManager.deltaTime);
        }
    }

    private static int GetLevelExperience(int level)
    {
        return EXPERIENCE_FACTOR * (level - 1) * (level - 1);
    }
}
