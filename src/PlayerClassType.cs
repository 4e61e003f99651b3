/// <summary>
/// The player's classes. NumPlayerClasses counts them; None is no class.
/// </summary>
public enum PlayerClassType
{
    Warrior,
    Ranger,
    Mage,
    NumPlayerClasses,
    None = -1
}
