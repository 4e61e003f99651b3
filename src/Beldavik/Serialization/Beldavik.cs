using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Beldavik.Saving;
namespace Beldavik.Serialization
{
	[CustomSerializer(typeof(Transform))]
	public class TransformSerializer : IComponentSerializer
	{
		public ComponentStorage Save(Component component, SavePass savePass)
		{
			var transform = component as Transform;

			// Store position, scale, and rotation
			return new TransformSaveData
			{
				savePass = savePass,
				localPosition = transform.localPosition,
				localRotation = transform.localRotation,
				localScale = transform.localScale
			};
		}

		public void Load(Component component, ComponentStorage saveData)
		{
			var transform = component as Transform;
			var transformData = saveData as TransformSaveData;

			// Load position, scale, and rotation
			transform.localPosition = transformData.localPosition;
			transform.localRotation = transformData.localRotation;
			transform.localScale = transformData.localScale;
		}
	}
}
namespace Beldavik.Saving
{
	public class StandardDataSerializer : DataSerializer
	{
		#region FORMAT VERSIONING - 1

		private const byte FORMAT_VERSION = 1;

		private BinaryFormatter m_binaryFormatter;

		public StandardDataSerializer()
		{
			m_binaryFormatter = new BinaryFormatter();
			// The binder keeps a save file from naming types that saves don't hold.
			m_binaryFormatter.Binder = new SaveDataBinder();
			CreateTypeSurrogates();
		}

		#endregion

		#region FORMAT VERSIONING - 2

		private static byte[] FORMAT_ID = new byte[] { 0x89, 0x4E, 0x41, 0x4E, 0x41, 0x57, 0x41, 0x54, 0x41, 0x49, 0x41, 0x0D, 0x0A, 0x1A, 0x0A };
		protected override byte[] FormatID { get { return FORMAT_ID; } }

		protected override byte FormatVersion { get { return FORMAT_VERSION; } }

		#endregion

		#region SERIALIZE & DESERIALIZE

		protected override void Serialize(Stream stream, SaveState saveState)
		{
			m_binaryFormatter.Serialize(stream, saveState);
		}

		protected override void Serialize(Stream stream, DataStorage saveData)
		{
			m_binaryFormatter.Serialize(stream, saveData);
		}

		protected override void Deserialize(Stream stream, out SaveState saveState)
		{
			saveState = m_binaryFormatter.Deserialize(stream) as SaveState;
		}

		protected override void Deserialize(Stream stream, out DataStorage saveData)
		{
			saveData = m_binaryFormatter.Deserialize(stream) as DataStorage;
		}

		#endregion

		#region SERIALIZE & DESERIALIZE HEADER

		protected override void WriteSaveGameHeader(BinaryWriter writer, SaveGame saveGame)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				m_binaryFormatter.Serialize(ms, saveGame);
				var bytes = ms.ToArray();
				writer.Write(bytes.Length);
				writer.Write(bytes);
			}
		}

		protected override SaveGame ReadSaveGameHeader(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			using (MemoryStream ms = new MemoryStream(reader.ReadBytes(length)))
			{
				return m_binaryFormatter.Deserialize(ms) as SaveGame;
			}
		}

		#endregion

		#region TYPE SURROGATES

		private void CreateTypeSurrogates()
		{
			SurrogateSelector surrogateSelector = new SurrogateSelector();

			// Register custom serialize/deserialize methods for non-serializable types
			surrogateSelector.AddSurrogate(typeof(Color), new StreamingContext(StreamingContextStates.All), new Serialization.BinaryFormatter.ColorSurrogate());
			surrogateSelector.AddSurrogate(typeof(Color32), new StreamingContext(StreamingContextStates.All), new Serialization.BinaryFormatter.Color32Surrogate());
			surrogateSelector.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), new Serialization.BinaryFormatter.Vector3Surrogate());
			surrogateSelector.AddSurrogate(typeof(Vector2), new StreamingContext(StreamingContextStates.All), new Serialization.BinaryFormatter.Vector2Surrogate());
			surrogateSelector.AddSurrogate(typeof(Quaternion), new StreamingContext(StreamingContextStates.All), new Serialization.BinaryFormatter.QuaternionSurrogate());
			surrogateSelector.AddSurrogate(typeof(Rect), new StreamingContext(StreamingContextStates.All), new Serialization.BinaryFormatter.RectSurrogate());

			m_binaryFormatter.SurrogateSelector = surrogateSelector;
		}

		#endregion
	}
}
namespace Beldavik.Saving
{
	public class StreamingDataCollector : SceneDataCollector
	{
		#region UNITY MESSAGES

		/// <summary>
		/// To be called by the PowerTools functions.
		/// This is sent BEFORE the scene is unloaded!
		/// </summary>
		void OnSplitSceneWillBeUnloaded()
		{
			// Preserve the relevant data
			SaveSystem.PreserveData(this);
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		void Reset()
		{
			ID = this.gameObject.name;
		}

		#endregion
	}
}
namespace Beldavik.Saving
{
	/// <summary>
	/// Registers itself with the save system so it can collect and restore save data.
	/// </summary>
	/// <remarks>
	/// Abstract methods are declared for derived classes.
	/// </remarks>
	public abstract class UniqueDataCollector : UniqueID, ISaveDataCollector
	{
		#region ISAVEDATACOLLECTOR

		public abstract void Collect(SaveState saveState, SavePass savePass);
		public abstract void Restore(SaveState saveState);

		#endregion

		#region UNITY MESSAGES

		protected override void Awake()
		{
			base.Awake();

			SaveSystem.Register(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			SaveSystem.Unregister(this);
		}

		#endregion
	}
}
namespace Beldavik.Saving
{
	[ExecuteInEditMode]
	public class UniqueID : MonoBehaviour
	{
		#region FIELDS

		[ReadOnlyValue("ID")]
		[SerializeField]
		private string m_id;
		[SerializeField]
		private UniqueIDRegistry m_registry;

		#endregion

		#region PROPERTIES

		/// <summary>
		/// Gets or sets the unique identifier for the object.
		/// </summary>
		/// <value>The unique identifier for the object.</value>
		public string ID
		{
			get { return m_id; }
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					if (m_registry != null)
					{
						// Ask the registry to change this ID to the given value

						string actualID = null;
						m_registry.ReplaceID(this, value, out actualID);

						if (actualID != null)
						{
							// The registry accepted the new ID, so use it

							m_id = actualID;
						}
					}
					else
					{
						// No registry, just set the specified ID as current
						m_id = value;
					}
				}
			}
		}

		public UniqueIDRegistry Registry
		{
			get { return m_registry; }
			set
			{
				if (value != m_registry)
				{
					RemoveFromRegistry();

					m_registry = value;

					AddToRegistry();
				}
			}
		}

		#endregion

		#region UNITY MESSAGES

		protected virtual void Awake()
		{
			AddToRegistry();
		}

		protected virtual void OnDestroy()
		{
			RemoveFromRegistry();
		}

		#endregion

		#region REGISTRY

		/// <summary>
		/// Adds this object to the registry.
		/// </summary>
		private void AddToRegistry()
		{
			if (m_registry != null)
			{
				// Newest registration overrides previous ID assignment
				m_registry.Register(this, m_id, out m_id);
			}
		}

		/// <summary>
		/// Removes this object from the registry.
		/// </summary>
		private void RemoveFromRegistry()
		{
			if (m_registry != null)
			{
				m_registry.Unregister(this);
			}
		}

		#endregion

		#region STATIC METHODS

		/// <summary>
		/// Generates a new ID.
		/// </summary>
		/// <returns>The unique identifier.</returns>
		public static string GetUniqueID()
		{
			return SaveSystemUtils.GetUniqueID();
		}

		#endregion
	}
}
namespace Beldavik.Saving
{
	[ExecuteInEditMode]
	public class UniqueIDRegistry : MonoBehaviour
	{
		#region FIELDS

		[SerializeField]
		private List<UniqueID> m_items;
		[SerializeField]
		private List<string> m_ids;

		private Dictionary<UniqueID, int> m_itemIndexTable;
		private Dictionary<string, int> m_idIndexTable;

		private static UniqueIDRegistry m_instance;

		#endregion

		#region UNITY MESSAGES

		void Awake()
		{
			if (m_instance == null)
			{
				m_instance = this;
				Initialize();
			}
			else
			{
				Debug.LogError("You can't have more than one Unique ID Registry in the scene");
				Object.Destroy(this);
			}
		}

		#endregion

		#region INITIALIZE

		void Initialize()
		{
			if (m_items == null)
			{
				m_items = new List<UniqueID>();
			}

			if (m_ids == null)
			{
				m_ids = new List<string>();
			}

			BuildItemIndexTable();
			BuildIDIndexTable();
		}

		private void BuildItemIndexTable()
		{
			if (m_itemIndexTable == null)
			{
				m_itemIndexTable = new Dictionary<UniqueID, int>();
			}

			m_itemIndexTable.Clear();

			for (int i = 0; i < m_items.Count; ++i)
			{
				m_itemIndexTable.Add(m_items[i], i);
			}
		}

		private void BuildIDIndexTable()
		{
			if (m_idIndexTable == null)
			{
				m_idIndexTable = new Dictionary<string, int>();
			}

			m_idIndexTable.Clear();

			for (int i = 0; i < m_items.Count; ++i)
			{
				m_idIndexTable.Add(m_ids[i], i);
			}
		}

		#endregion

		#region GETTING INDEX

		public bool IsRegistered(UniqueID item)
		{
			return m_itemIndexTable.ContainsKey(item);
		}

		public string GetID(UniqueID item)
		{
			if (m_itemIndexTable.ContainsKey(item))
			{
				return m_ids[m_itemIndexTable[item]];
			}

			return null;
		}

		public UniqueID GetByID(string id)
		{
			if (m_idIndexTable.ContainsKey(id))
			{
				return m_items[m_idIndexTable[id]];
			}

			return null;
		}

		#endregion

		#region REGISTRY METHODS

		public void Register(UniqueID item, out string newID)
		{
			if (!IsRegistered(item))
			{
				// Create the new ID
				newID = UniqueID.GetUniqueID();

				// Add to data structures
				m_items.Add(item);
				m_ids.Add(newID);

				// Add to lookup tables
				m_itemIndexTable.Add(item, m_items.Count - 1);
				m_idIndexTable.Add(newID, m_ids.Count - 1);
			}
			else
			{
				// No need to register, just ask for the ID and return it
				newID = GetID(item);
			}
		}

		public void Register(UniqueID item, string desiredID, out string newID)
		{
			if (!IsRegistered(item))
			{
				// Check whether ID is valid, if not create new one
				if (!string.IsNullOrEmpty(desiredID) && !m_idIndexTable.ContainsKey(desiredID))
				{
					// Desired key is valid, use it
					newID = desiredID;
				}
				else
				{
					// Desired key is invalid or taken already, create new one
					newID = UniqueID.GetUniqueID();
				}

				// Add to data structures
				m_items.Add(item);
				m_ids.Add(newID);

				// Add to lookup tables
				m_itemIndexTable.Add(item, m_items.Count - 1);
				m_idIndexTable.Add(newID, m_ids.Count - 1);
			}
			else
			{
				// No need to register, just ask for the ID and return it
				newID = GetID(item);
			}
		}

		public void ReplaceID(UniqueID item, string desiredID, out string newID)
		{
			if (IsRegistered(item) && !string.IsNullOrEmpty(desiredID) && !m_idIndexTable.ContainsKey(desiredID))
			{
				newID = desiredID;

				// Modify the ID
				m_ids[m_itemIndexTable[item]] = newID;

				// Rebuild table
				BuildIDIndexTable();
				return;
			}

			// Unable to replace ID
			newID = null;
		}

		public void Unregister(UniqueID item)
		{
			if (IsRegistered(item))
			{
				int index = m_itemIndexTable[item];

				// Remove from data structures
				m_items.RemoveAt(index);
				m_ids.RemoveAt(index);

				// Rebuild lookup tables
				BuildItemIndexTable();
				BuildIDIndexTable();
			}
		}

		#endregion

		#region STATIC METHODS

		public static UniqueIDRegistry Find()
		{
			return m_instance;
		}

		#endregion
	}
}
