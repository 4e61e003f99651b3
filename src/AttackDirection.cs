/// <summary>
/// Where a hit comes from, seen from the defender.
/// </summary>
public enum AttackDirection
{
    Front,
    Flank,
    Rear
}
