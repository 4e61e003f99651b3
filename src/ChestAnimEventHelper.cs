/*
 * Forwards animation open and close events to the assigned Chest, doing nothing if none is
 * assigned.
 */
using UnityEngine;

public class ChestAnimEventHelper : MonoBehaviour
{
	[SerializeField]
	private Chest m_chest;

	private void OnChestOpened()
	{
		if (m_chest != null)
		{
			m_chest.OnChestOpened();
		}
	}

	private void OnChestClosed()
	{
		if (m_chest != null)
		{
			m_chest.OnChestClosed();
		}
	}
}
