/*
 * Blocks horse summoning while a collider tagged Player is inside this trigger, and allows it
 * again when that collider leaves.
 */
using UnityEngine;

public class DisableHorseInArea : MonoBehaviour
{
	// Methods...
	public void OnTriggerEnter(Collider other)
	{
		if(other.tag == "Player")
		{
			HorseManager.AllowHorseSummoning = false;
		}
	}

	public void OnTriggerExit(Collider other)
	{
		if(other.tag == "Player")
		{
			HorseManager.AllowHorseSummoning = true;
		}
	}
}
