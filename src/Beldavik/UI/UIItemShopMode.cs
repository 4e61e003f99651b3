/*
 * Selects whether the item shop is in buying or selling mode.
 */
namespace Beldavik.UI
{
    public enum UIItemShopMode
    {
        Buy,
        Sell
    }
}
