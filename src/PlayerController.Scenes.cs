using Beldavik.Saving;
using Beldavik.SceneManagement;
using UnityEngine;

/// <summary>
/// The player's part in changing scenes: whether fast travel is allowed where the player stands,
/// and the travel to a fast travel point; and its HUD, which cutscenes hide.
/// </summary>
public partial class PlayerController
{
    public GameObject UI
    {
        get { return m_ui; }
    }

    /// <summary>
    /// Cleared while an area or a scene forbids fast travel (DisableFastTravelInArea/InScene).
    /// </summary>
    public static bool AllowFastTravel { get; set; } = true;

    /// <summary>
    /// Travels to an unlocked point while fast travel is allowed: the scene left behind is
    /// preserved, the point's scene loads and its PlayerSpawner places the player at the point's
    /// spawn location, handed on in the temporary state. Tells whether the travel started.
    /// </summary>
    public static bool FastTravel(FastTravelPoint point)
    {
        if (!AllowFastTravel || !point.IsUnlocked)
        {
            return false;
        }

        SaveSystem.TempState.Set("DesiredSpawnLocation", point.SpawnLocation);
        SaveSystem.PreserveData();
        SceneManager.LoadSceneAsync(point.SceneName);
        return true;
    }
}
