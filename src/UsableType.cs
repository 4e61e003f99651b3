/// <summary>
/// Categories of usable items, such as potions, mounts, gold, XP and gold boosts, map keys and
/// junk.
/// </summary>
public enum UsableType
{
    HealthPotion,
    BuffPotion,
    QuestItem,
    Mount,
    Gold,
    DoubleXP,
    DoubleGold,
    WorldMapKey,
    Junk,
    AirPotion
}
