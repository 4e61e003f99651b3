/// <summary>
/// What an item is paid with in the shops.
/// </summary>
public enum ItemPriceType
{
    Gold,
    Gems
}
