/// <summary>
/// The stats of a character that the character screens show, one field each.
/// </summary>
public enum CharacterStatID
{
    AttackPower,
    AttackSpeed,
    SpellPower,
    Armor,
    MagicResistance,
    MaxHealth,
    MaxEnergy,
    HealthRegenRate,
    EnergyRegenRate,
    LifeOnHit,
    PhysicalDamage,
    MagicalDamage,
    FireDamage,
    IceDamage,
    EarthDamage,
    LightningDamage,
    CriticalDamage,
    CriticalChance,
    BlockReduction,
    FireResistance,
    IceResistance,
    EarthResistance,
    LightningResistance,
    PoisonResistance,
    StunResistance,
    StaggerResistance,
    StaggerChance
}
