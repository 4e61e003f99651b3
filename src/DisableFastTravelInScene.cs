using UnityEngine;

/// <summary>
/// Disables fast travel for the duration of the scene
/// </summary>
public class DisableFastTravelInScene : MonoBehaviour
{
	#region UNITY MESSAGES

	void Awake()
	{
		// Disable fast travel
		PlayerController.AllowFastTravel = false;
	}

	/// <summary>
	/// Destroying this object, including on scene unload, always re-enables fast travel.
	/// </summary>
	void OnDestroy()
	{
		// Enable fast travel
		PlayerController.AllowFastTravel = true;
	}

	#endregion
}
