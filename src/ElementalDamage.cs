/// <summary>
/// The element of a damage share; each is reduced by the defender's resistance to it.
/// </summary>
public enum ElementalDamage
{
    Fire,
    Ice,
    Earth,
    Lightning
}
