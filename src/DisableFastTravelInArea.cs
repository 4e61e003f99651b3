using UnityEngine;

/// <summary>
/// When the player enters this collider, they will be prevented from using Fast Travel until they exit this collider
/// </summary>
public class DisableFastTravelInArea : MonoBehaviour
{
	#region UNITY MESSAGES

	/// <summary>
	/// Sets a single shared flag: exiting always re-enables fast travel, whatever else set it.
	/// </summary>
	public void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player")
		{
			// Disable fast travel
			PlayerController.AllowFastTravel = false;
		}
	}

	public void OnTriggerExit(Collider other)
	{
		if (other.tag == "Player")
		{
			// Enable fast travel
			PlayerController.AllowFastTravel = true;
		}
	}

	#endregion
}
