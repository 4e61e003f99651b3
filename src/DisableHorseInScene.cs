/*
 * Blocks horse summoning from Awake until this object is destroyed.
 */
using UnityEngine;

public class DisableHorseInScene : MonoBehaviour
{
	// Methods...
	private void Awake()
	{
		HorseManager.AllowHorseSummoning = false;
	}

	private void OnDestroy()
	{
		HorseManager.AllowHorseSummoning = true;
	}
}
