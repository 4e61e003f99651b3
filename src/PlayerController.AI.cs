using UnityEngine;

/// <summary>
/// The player's controller: the camera, and the one object the player can interact with at a time.
/// </summary>
public partial class PlayerController
{
    private IIntractableItem m_interactionTarget;

    /// <summary>
    /// The camera that follows the player.
    /// </summary>
    public GameObject Camera
    {
        get { return UnityEngine.Camera.main != null ? UnityEngine.Camera.main.gameObject : null; }
    }

    /// <summary>
    /// A living player can interact.
    /// </summary>
    public bool CanInteract
    {
        get { return Character.Health > 0; }
    }

    /// <summary>
    /// Makes the item the interaction target unless another one is; tells whether it is now.
    /// </summary>
    public bool RegisterInteractionTarget(IIntractableItem target)
    {
        if (m_interactionTarget != null && m_interactionTarget != target)
        {
            return false;
        }

        m_interactionTarget = target;
        return true;
    }

    /// <summary>
    /// Drops the item if it is the interaction target; tells whether it was.
    /// </summary>
    public bool UnregisterInteractionTarget(IIntractableItem target)
    {
        if (target == null || m_interactionTarget != target)
        {
            return false;
        }

        m_interactionTarget = null;
        return true;
    }
}
