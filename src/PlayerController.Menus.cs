using UnityEngine.Events;

/// <summary>
/// What the menus ask of the player: whether it fights (the pause menu offers no save then) and its
/// death, which opens the game-over menu.
/// </summary>
public partial class PlayerController
{
    /// <summary>
    /// Raised when the player's health runs out.
    /// </summary>
    public event UnityAction Dead;

    public bool IsInCombat
    {
        get
        {
            CombatController combat = GetComponent<CombatController>();
            return combat != null && combat.IsInCombat;
        }
    }

    private void HandleHealthDepleted(Character character)
    {
        if (Dead != null)
        {
            Dead();
        }
    }
}
