namespace Beldavik.UI
{
    /// <summary>
    /// Whether a stacked menu is drawn and updated, drawn only, or hidden and not updated.
    /// </summary>
    public enum MenuStackFlags
    {
        DrawAndUpdate, DrawOnly, HideAndDontUpdate
    }
}
