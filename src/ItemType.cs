/// <summary>
/// The two kinds of item: usable items stack in the bag, equipable items are worn one per slot.
/// </summary>
public enum ItemType
{
    Usable,
    Equipable
}
