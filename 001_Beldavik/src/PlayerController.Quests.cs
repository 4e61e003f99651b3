using UnityEngine;

/// <summary>
/// What quests and conversations use of the player: the root of its UI, which holds the HUD and the
/// quest windows and is hidden while a conversation locks the player.
/// </summary>
public partial class PlayerController
{
    public GameObject UI
    {
        get { return m_ui; }
    }
}
