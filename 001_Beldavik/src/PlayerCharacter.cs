using System;

/// <summary>
/// The player's character: a Character that gains experience and levels up. The experience needed
/// to reach a level grows with the square of the level: level 2 at 100, level 3 at 400, level 4
/// at 900, and so on.
/// </summary>
public class PlayerCharacter : Character, ILevelingCharacter, ILeveledCharacter
{
    private const int EXPERIENCE_FACTOR = 100;

    public event Action<ILevelingCharacter> XPChanged;

    private int m_level = 1;
    private int m_experience;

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

    private static int GetLevelExperience(int level)
    {
        return EXPERIENCE_FACTOR * (level - 1) * (level - 1);
    }
}
