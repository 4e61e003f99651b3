/*
 * Keeps, as a Unity asset, a list of factions plus three square tables of flags recording whether
 * one faction is in conflict with, allied to, or neutral toward another. Each query turns both
 * characters' factions into indices through FactionUtils.GetFactionIndex, then reads the first
 * character's row at the second character's column.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "PelroRa/Faction Settings")]
public class FactionSettings : ScriptableObject
{
	[Serializable]
	private class Mask
	{
		public bool[] data;
	}

	[Serializable]
	private struct Faction
	{
		public string name;
		public int id;
	}

	[SerializeField] private Faction[] m_factions;
	[SerializeField] private Mask[] m_conflictMasks;
	[SerializeField] private Mask[] m_allianceMasks;
	[SerializeField] private Mask[] m_neutralityMasks;
	/// <summary>
	/// Highest ID handed out so far; Reset pre-increments it to give IDs 1, 2 and 3.
	/// </summary>
	[SerializeField, HideInInspector] private int m_maxID;

	public bool AreCharactersEnemies(Character a, Character b)
	{
		int a_factionIndex = FactionUtils.GetFactionIndex(a.Faction);
		int b_factionIndex = FactionUtils.GetFactionIndex(b.Faction);

		// Indexed row-first by a, so the answer is a's view of b, and swapping the arguments can
		// give a different result.
		var conflictMask = m_conflictMasks[a_factionIndex];

		return conflictMask.data[b_factionIndex];
	}

	public bool AreCharactersAllies(Character a, Character b)
	{
		int a_factionIndex = FactionUtils.GetFactionIndex(a.Faction);
		int b_factionIndex = FactionUtils.GetFactionIndex(b.Faction);

		var allianceMask = m_allianceMasks[a_factionIndex];

		return allianceMask.data[b_factionIndex];
	}

	public bool AreCharactersNeutral(Character a, Character b)
	{
		int a_factionIndex = FactionUtils.GetFactionIndex(a.Faction);
		int b_factionIndex = FactionUtils.GetFactionIndex(b.Faction);

		var mask = m_neutralityMasks[a_factionIndex];

		return mask.data[b_factionIndex];
	}

	/// <summary>
	/// Unity calls this when the asset is created or reset in the Editor; it builds three default
	/// factions and all-false 3x3 tables, so queries among these three answer false until flags are
	/// set.
	/// </summary>
	private void Reset()
	{
		m_factions = new Faction[3];
		m_conflictMasks = new Mask[3];
		m_allianceMasks = new Mask[3];
		m_neutralityMasks = new Mask[3];
		m_maxID = 0;
		m_factions[0].name = "Neutral";
		m_factions[0].id = ++m_maxID;
		m_factions[1].name = "Player";
		m_factions[1].id = ++m_maxID;
		m_factions[2].name = "Companion";
		m_factions[2].id = ++m_maxID;

		for (int i = 0; i < m_factions.Length; i++)
		{
			m_conflictMasks[i] = new Mask();
			m_conflictMasks[i].data = new bool[m_factions.Length];
			m_allianceMasks[i] = new Mask();
			m_allianceMasks[i].data = new bool[m_factions.Length];
			m_neutralityMasks[i] = new Mask();
			m_neutralityMasks[i].data = new bool[m_factions.Length];
		}
	}
}
