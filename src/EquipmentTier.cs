/// <summary>
/// The tier of an equipable item (white, green, blue, yellow).
/// </summary>
public enum EquipmentTier
{
    White,
    Green,
    Blue,
    Yellow
}
