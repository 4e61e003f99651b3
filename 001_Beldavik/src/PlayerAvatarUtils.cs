/// <summary>
/// The customization area's avatar builder, as far as the items area calls it. Rebuilding a
/// class's avatar dresses its model in the equipped armour's avatar slots, which is rendering
/// alone and is not rebuilt here: the equipment's stats and weapon models are on the class already
/// (PlayerEquipUtils).
/// </summary>
public static class PlayerAvatarUtils
{
    public static void GenerateAvatar(PlayerClass playerClass)
    {
    }
}
