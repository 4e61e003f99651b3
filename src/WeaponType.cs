/// <summary>
/// Movement allowed while attacking, and weapon kinds stored as bit flags.
/// </summary>
public enum WhileAttacking
{
    MeleeForward,
    Immobile,
    MoveFree,
}

/// <summary>
/// Each member is a distinct power of two, so several kinds combine into one value. For example,
/// Sword | Shield = 1 + 128 = 129. A value of 0 has no named member.
/// </summary>
[System.Flags]
public enum WeaponType
{
    Sword = 1,
    Bow = 2,
    Staff = 4,
    Rifle = 8,
    SpellBook = 16,
    TwoHandedSword = 32,
    DualWieldSword = 64,
    Shield = 128
}
