/*
 * Item container mode, either Take or Give.
 */
namespace Beldavik.UI
{
    public enum ItemContainerMode
    {
        Take, Give
    }
}
