/// <summary>
/// The equipment slots of a player class, as its save data lists them, and the quick slots for
/// usable items and the mount.
/// </summary>
public enum PlayerEquipSlotType
{
    Weapon,
    QuickSwapWeapon,
    Torso,
    Helmet,
    Trousers,
    Boots,
    Gloves,
    Shoulders,
    Shield,
    Quiver,
    Necklace,
    Ring,
    PrimaryUsable,
    SecondaryUsable,
    Mount
}
