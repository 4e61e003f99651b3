/*
 * When the character's health is depleted, creates a loot bag and fills it with randomly chosen
 * entries. Each pick spends its selectionCost from the budget, and filling stops when the budget
 * runs out, the bag is full or a roll picks nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(Character))]
public class DropRandomLoot : MonoBehaviour
{
	[Serializable]
	public class LootEntry
	{
		public string		name;
		public ItemType		itemType;
		public int			itemID;
		public int			minQuantity;
		public int			maxQuantity;
		public int			selectionCost;

		[Range(0, 100)]
		public int			chance;
	}

	[SerializeField]
	private int					m_selectionBudget;
	[SerializeField]
	private List<LootEntry>		m_entries;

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
			// The budget field itself is reduced, so it stays spent on this component after the
			// drop.
			while (m_selectionBudget > 0 && !lootBag.IsFull)
			{
				var lootEntry = ChooseRandomEntry();
				if (lootEntry == null)
				{
					break;
				}
				else
				{
					if (lootEntry.itemType == ItemType.Usable)
					{
						// Adding one to the exclusive maximum makes the range inclusive, so 1 to 3
						// yields 1, 2 or 3.
						lootBag.AddUsableItem(lootEntry.itemID, UnityEngine.Random.Range(lootEntry.minQuantity, lootEntry.maxQuantity + 1));
					}
					else
					{
						lootBag.AddEquipableItem(lootEntry.itemID);
					}
					m_selectionBudget -= lootEntry.selectionCost;
				}
			}
		}
	}

	private LootEntry ChooseRandomEntry()
	{
		// Walks the affordable entries and subtracts each chance from the roll. With chances 30
		// and 50 and a roll of 45, the first is passed, leaving 15, and the second is picked.
		// Rolls from 80 to 99 return null.
		int roll = UnityEngine.Random.Range(0, 100);
		for (int idx = 0; idx < m_entries.Count; idx++)
		{
			if (m_entries[idx].selectionCost > m_selectionBudget)
			{
				continue; // skip this entry
			}

			if (roll < m_entries[idx].chance)
			{
				return m_entries[idx];
			}
			else
			{
				roll -= m_entries[idx].chance;
			}
		}

		return null;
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
