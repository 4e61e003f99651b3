/// <summary>
/// Read access to a character's stat block (CharacterStats).
/// </summary>
public interface ICharacterStats
{
    /// <summary>
    /// Every stat except DamageMultiplier matches a CharacterStatID member of the same name.
    /// </summary>
    int AttackPower { get; }
    int AttackSpeed { get; }
    int SpellPower { get; }
    int MaxHealth { get; }
    int MaxEnergy { get; }
    int Armor { get; }
    int MagicResistance { get; }
    /// <summary>
    /// Whole points per second; Character carries the fractions between frames.
    /// </summary>
    int HealthRegenRate { get; }
    int EnergyRegenRate { get; }
    int LifeOnHit { get; }
    IntRange PhysicalDamage { get; }
    IntRange MagicalDamage { get; }
    int FireDamage { get; }
    int IceDamage { get; }
    int EarthDamage { get; }
    int LightningDamage { get; }
    int CriticalDamage { get; }
    /// <summary>
    /// The only float stat, and it has no CharacterStatID entry.
    /// </summary>
    float DamageMultiplier { get; }
    int CriticalChance { get; }
    int StaggerChance { get; }
    int BlockReduction { get; }
    int FireResistance { get; }
    int IceResistance { get; }
    int EarthResistance { get; }
    int LightningResistance { get; }
    int PoisonResistance { get; }
    int StunResistance { get; }
    int StaggerResistance { get; }
}
