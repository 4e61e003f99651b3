using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Beldavik.Saving;

namespace Beldavik.SceneManagement
{
	/// <summary>
	/// Scene-wide singleton holding the runtime unlock state of the points in the database asset.
	/// The static methods do nothing while there is no instance or no asset.
	/// </summary>
	public class FastTravelDatabase : MonoBehaviour
	{
		#region FIELDS

		[SerializeField]
		private FastTravelDatabaseAsset m_database;

		#endregion

		#region FIELDS - PRIVATE

		private Dictionary<int, FastTravelPoint> m_fastTravelLookup;

		private static FastTravelDatabase m_instance;

		#endregion

		#region UNITY MESSAGES

		private void Awake()
		{
			if (m_instance == null)
			{
				m_instance = this;

				// Build the lookup dictionary
				m_fastTravelLookup = new Dictionary<int, FastTravelPoint>();

				// Initialize resets each point to its start-unlocked value, so this must run
				// before Load, or loaded unlocks are overwritten.
				for (int i = 0; i < m_database.fastTravelPoints.Count; ++i)
				{
					// Initialize each Fast Travel Point
					m_database.fastTravelPoints[i].Initialize();

					// With duplicate IDs the first point wins the lookup. Later duplicates are
					// still initialized and saved but can't be unlocked by ID.
					if (!m_fastTravelLookup.ContainsKey(m_database.fastTravelPoints[i].ID))
					{
						m_fastTravelLookup.Add(m_database.fastTravelPoints[i].ID, m_database.fastTravelPoints[i]);
					}
				}
			}
			else
			{
				// Removes only this component, not its GameObject, so the first instance stays the
				// one registered.
				Destroy(this);
				return;
			}
		}

		private void OnDestroy()
		{
			// Only the registered instance clears the static, so destroying a rejected duplicate
			// leaves the singleton in place.
			if (m_instance == this)
			{
				m_instance = null;
			}
		}

		#endregion

		#region PRIVATE METHODS

		/// <summary>
		/// Writes the IDs of unlocked points in asset list order, replacing any fast travel data
		/// already on the save state.
		/// </summary>
		private void SaveInternal(SaveState saveState)
		{
			FastTravelSaveData fastTravelData = new FastTravelSaveData();

			// Initialize the list of unlocked Fast Travel Point IDs
			fastTravelData.unlockedFastTravelPoints = new List<int>();

			for (int i = 0; i < m_database.fastTravelPoints.Count; ++i)
			{
				if (m_database.fastTravelPoints[i].IsUnlocked)
				{
					// Found an unlocked Fast Travel Point, so add it to the collection
					fastTravelData.unlockedFastTravelPoints.Add(m_database.fastTravelPoints[i].ID);
				}
			}

			// Add data to the Save State
			saveState.fastTravelSaveData = fastTravelData;
		}

		/// <summary>
		/// Only ever unlocks, never locks: points unlocked at start or earlier stay unlocked, and
		/// saved IDs missing from the asset are skipped.
		/// </summary>
		private void LoadInternal(SaveState saveState)
		{
			if (saveState != null && saveState.fastTravelSaveData != null)
			{
				List<int> unlockedFastTravelPoints = saveState.fastTravelSaveData.unlockedFastTravelPoints;

				// Go through the list of unlocked IDs and find each corresponding Fast Travel Point
				// and mark it as unlocked
				for (int i = 0; i < unlockedFastTravelPoints.Count; ++i)
				{
					FastTravelPoint point = null;

					if (m_fastTravelLookup.TryGetValue(unlockedFastTravelPoints[i], out point))
					{
						point.IsUnlocked = true;
					}
				}
			}
		}

		private void UnlockFastTravelPointInternal(int id)
		{
			FastTravelPoint point = null;

			// Unknown IDs are ignored, and unlocking an already unlocked point changes nothing.
			if (m_fastTravelLookup.TryGetValue(id, out point))
			{
				point.IsUnlocked = true;
			}
		}

		#endregion

		#region STATIC METHODS - EXTERNAL ACCESS

		/// <summary>
		/// Gets the fast travel points with the given group ID
		/// </summary>
		/// <param name="groupID">The group ID to search for</param>
		/// <returns>The fast travel points with the given group ID</returns>
		public static IEnumerable<FastTravelPoint> GetFastTravelPointsByGroup(int groupID)
		{
			// Negative group IDs always yield an empty sequence.
			if (m_instance == null ||
				m_instance.m_database == null ||
				groupID < 0)
			{
				return Enumerable.Empty<FastTravelPoint>();
			}

			// Deferred query: the list is fixed now, but matches are found only when the result is
			// enumerated.
			return m_instance.m_database.fastTravelPoints.Where(ftp => {
				return ftp.GroupID == groupID;
			});
		}

		/// <summary>
		/// Unlocks a Fast Travel Point given by the ID
		/// </summary>
		/// <param name="id">The ID of the Fast Travel Point to unlock</param>
		public static void UnlockFastTravelPoint(int id)
		{
			if (m_instance != null &&
				m_instance.m_database != null)
			{
				m_instance.UnlockFastTravelPointInternal(id);
			}
		}

		#endregion

		#region STATIC METHODS - SAVE & LOAD

		/// <summary>
		/// Saves the Fast Travel Database
		/// </summary>
		/// <param name="saveState">The Save State to add data to</param>
		public static void Save(SaveState saveState)
		{
			if (m_instance != null &&
				m_instance.m_database != null)
			{
				m_instance.SaveInternal(saveState);
			}
		}

		/// <summary>
		/// Loads the Fast Travel Database
		/// </summary>
		/// <param name="saveState">The Save State to load data from</param>
		public static void Load(SaveState saveState)
		{
			if (m_instance != null &&
				m_instance.m_database != null)
			{
				m_instance.LoadInternal(saveState);
			}
		}

		#endregion
	}
}
