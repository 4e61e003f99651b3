/// <summary>
/// Physical attacks are scaled by attack power and reduced by armor; magical ones by spell power
/// and magic resistance.
/// </summary>
public enum AttackType
{
    Physical,
    Magical
}
