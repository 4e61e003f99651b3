/*
 * When the character's health is depleted, creates a loot bag at its position through the player's
 * inventory and fills it with the configured entries in list order.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(Character))]
public class DropLoot : MonoBehaviour
{
	[Serializable]
	public class LootEntry
	{
		public string		name;
		public ItemType		itemType;
		public int			itemID;
		public int			quantity;
	}

	[SerializeField]
	private List<LootEntry>	m_entries;

	void Start()
	{
		Character character = GetComponent<Character>();
		character.HealthDepleted += HandleHealthDepleted;
	}

	private void HandleHealthDepleted(Character character)
	{
		var lootBag = CreateLootBag();
		if (lootBag != null)
		{
			// Stops once the bag is full, so entries past that point are not dropped.
			for (int i = 0; i < m_entries.Count && !lootBag.IsFull; i++)
			{
				if (m_entries[i].itemType == ItemType.Usable)
				{
					lootBag.AddUsableItem(m_entries[i].itemID, m_entries[i].quantity);
				}
				else
				{
					// Entries that are not usable add a single equipable item, and their quantity
					// is not read.
					lootBag.AddEquipableItem(m_entries[i].itemID);
				}
			}
		}
	}

	private ItemContainer CreateLootBag()
	{
		PlayerController player = PlayerController.GetInstance();
		if (player != null)
		{
			return player.Inventory.CreateLootBag(transform.position);
		}

		Debug.LogError("Can't drop loot if player is not loaded!");
		return null;
	}
}
