/*
 * When the attached character's health is depleted, adds a random amount of gold to the player's
 * inventory and shows a notification.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

[RequireComponent(typeof(Character))]
public class DropGold : MonoBehaviour
{
	[SerializeField]
	private int m_minGold;
	[SerializeField]
	private int m_maxGold;

	void Start()
	{
		Character character = GetComponent<Character>();
		character.HealthDepleted += HandleHealthDepleted;
	}

	private void HandleHealthDepleted(Character character)
	{
		PlayerController player = PlayerController.GetInstance();
		Inventory playerInventory = player.GetComponent<Inventory>();

		// The integer Range excludes the maximum, so min 2 and max 5 give 2, 3 or 4.
		var gold = UnityEngine.Random.Range(m_minGold, m_maxGold);

		playerInventory.AddGold(gold);

		Beldavik.UI.UIInterface.Instance.PushNotification("+{0} Gold", gold);
    }

	void OnValidate()
	{
		// Only negative values are clamped.
		m_minGold = Mathf.Max(m_minGold, 0);
		m_maxGold = Mathf.Max(m_maxGold, 0);
	}
}
