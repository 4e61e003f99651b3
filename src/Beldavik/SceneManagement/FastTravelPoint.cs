using System;
using UnityEngine;

namespace Beldavik.SceneManagement
{
	/// <summary>
	/// Defines a Fast Travel Point
	/// </summary>
	[Serializable]
	public class FastTravelPoint
	{
		#region FIELDS - EDITABLE

		/// <summary>
		/// Key for the lookup, triggers and save data; it must not change once saves exist.
		/// </summary>
		[SerializeField]
		private int m_id;
		[SerializeField]
		private int m_groupID;
		[SerializeField]
		private string m_sceneName;
		[SerializeField]
		private string m_spawnLocation;
		[SerializeField]
		private Vector2 m_positionOnMap;
		[SerializeField]
		private bool m_startUnlocked;

		#endregion

		#region FIELDS - PRIVATE

		/// <summary>
		/// Not serialized by Unity. It stays false until Initialize copies m_startUnlocked, and
		/// persists only through save data.
		/// </summary>
		private bool m_isUnlocked;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// Gets the unique ID of this Fast Travel Point
		/// </summary>
		public int ID
		{
			get { return m_id; }
		}

		public int GroupID
		{
			get { return m_groupID; }
		}

		/// <summary>
		/// Gets the name of the scene this Fast Travel Point links to
		/// </summary>
		public string SceneName
		{
			get { return m_sceneName; }
		}

		/// <summary>
		/// Gets the name of the spawn location to use when entering the scene
		/// If blank, it will use the default one
		/// </summary>
		public string SpawnLocation
		{
			get { return m_spawnLocation; }
		}

		/// <summary>
		/// Gets the position on the world map where this Fast Travel Point resides
		/// </summary>
		public Vector2 PositionOnMap
		{
			get { return m_positionOnMap; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has been unlocked
		/// </summary>
		/// <value>True if this instance has been unlocked</value>
		public bool IsUnlocked
		{
			get { return m_isUnlocked; }
			// Public setter, though the database itself only ever sets it to true.
			set { m_isUnlocked = value; }
		}

		#endregion

		#region PUBLIC METHODS

		/// <summary>
		/// Initializes this instance
		/// This should be called to perform first-time setup
		/// </summary>
		public void Initialize()
		{
			// Called from FastTravelDatabase.Awake; calling it again discards unlocks made at
			// runtime.
			m_isUnlocked = m_startUnlocked;
		}

		#endregion
	}
}
