/// <summary>
/// The kinds of equipable item: weapons (Melee first, so an unset type is a melee weapon), the shield
/// and quiver, and the pieces of armour and jewellery.
/// </summary>
public enum EquipableType
{
    Melee,
    Fists,
    Sword,
    Bow,
    Staff,
    SpellBook,
    Rifle,
    Shield,
    Quiver,
    Torso,
    Helmet,
    Trousers,
    Boots,
    Gloves,
    Shoulders,
    Neckless,
    Ring
}
