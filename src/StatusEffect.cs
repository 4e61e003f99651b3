/// <summary>
/// The status effects that hurt over time; each is resisted by its own resistance.
/// </summary>
public enum StatusEffect
{
    Burning,
    Poisoned
}
