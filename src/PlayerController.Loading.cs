using RAIN.Entities;
using UnityEngine;

/// <summary>
/// What a scene load does to the player while the level settles: it locks the controls, hides the
/// HUD and hides the player from the AIs (its entity rig), then gives them back.
/// </summary>
public partial class PlayerController
{
    [SerializeField]
    private GameObject m_ui;

    private bool m_isControllable = true;

    public bool IsControllable
    {
        get { return m_isControllable; }
    }

    public void SetControllable(bool controllable)
    {
        m_isControllable = controllable;
    }

    public void SetHUDVisibility(bool visible)
    {
        if (m_ui != null)
        {
            m_ui.SetActive(visible);
        }
    }

    public void SetAIVisibility(bool visible)
    {
        EntityRig rig = GetComponentInChildren<EntityRig>();
        if (rig != null)
        {
            rig.Entity.IsActive = visible;
        }
    }
}
