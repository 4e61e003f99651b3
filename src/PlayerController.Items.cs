using UnityEngine;

/// <summary>
/// The player's controller: its inventory, its HUD, and the interaction with the one target it
/// has registered (a chest, a door, a plant...), which the touch controls start.
/// </summary>
public partial class PlayerController
{
    public Inventory Inventory
    {
        get { return GetComponent<Inventory>(); }
    }

    public IIntractableItem InteractionTarget
    {
        get { return m_interactionTarget; }
    }

    /// <summary>
    /// Interacts with the registered target, if the player can.
    /// </summary>
    public void Interact()
    {
        if (m_interactionTarget != null && CanInteract)
        {
            m_interactionTarget.Interact();
        }
    }
}
