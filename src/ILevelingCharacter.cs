using System;

/// <summary>
/// A character that gains experience and levels up with it.
/// </summary>
public interface ILevelingCharacter
{
    event Action<ILevelingCharacter> XPChanged;

    /// <summary>Experience gathered in total.</summary>
    int Experience { get; }

    /// <summary>Experience at which the current level was reached.</summary>
    int PreviousLevelExperience { get; }

    /// <summary>Experience at which the next level is reached.</summary>
    int NextLevelExperience { get; }

    void GainXP(int amount);
}
