/// <summary>
/// What the online screens ask of the player: its gem shop, which the gem shop's screen opens.
/// </summary>
public partial class PlayerController
{
    /// <summary>
    /// The player's gem shop (on the player or under it), or null when it has none.
    /// </summary>
    public GemShop GemItemShop
    {
        get { return GetComponentInChildren<GemShop>(); }
    }
}
