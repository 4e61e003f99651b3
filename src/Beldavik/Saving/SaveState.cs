using System.Collections.Generic;

namespace Beldavik.Saving
{
    /// <summary>
    /// <para>
    /// Contains a serialized copy of the game's entire state that can be
    /// restored at any time. Being a serializable class means that any class
    /// referenced by this class can be written to disk or sent over the
    /// network, including all of the class's other dependencies recursively.
    /// However, this nested dependency resolution functionality is only available
    /// if you enable dynamically generated serialization assemblies for the
    /// Unity player:
    /// http://docs.unity3d.com/Documentation/Manual/script-Serialization.html
    /// </para>
    /// </summary>
    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class SaveState
    {
        /// <summary>
        /// Warrior customization save data - loaded at application start so it's available before the save is loaded
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public CustomizationSaveData warriorCustomization = null;

        /// <summary>
        /// Ranger customization save data - loaded at application start so it's available before the save is loaded
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        public CustomizationSaveData rangerCustomization = null;

        /// <summary>
        /// Mage customization save data - loaded at application start so it's available before the save is loaded
        /// </summary>
        [ProtoBuf.ProtoMember(4)]
        public CustomizationSaveData mageCustomization = null;

        /// <summary>
        /// Data storage.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        private Dictionary<string, SceneStorage> m_sceneSaveData;

        /// <summary>
        /// Player save data
        /// </summary>
        [ProtoBuf.ProtoMember(5)]
        public PlayerStorage playerStorage = null;

        /// <summary>
        /// Dialogue System save data
        /// </summary>
        [ProtoBuf.ProtoMember(6)]
        public byte[] dialogueSystemData = null;

        /// <summary>
        /// Horse save data
        /// </summary>
        [ProtoBuf.ProtoMember(7)]
        public HorseSaveData horseSaveData = null;

        /// <summary>
        /// Fast travel save data
        /// </summary>
        [ProtoBuf.ProtoMember(8)]
        public FastTravelSaveData fastTravelSaveData = null;

        /// <summary>
        /// Fetch Quest tracking system save data
        /// </summary>
        [ProtoBuf.ProtoMember(9)]
        public FetchQuestTrackingSystemSaveData fetchQuestTrackingSaveData = null;

        /// <summary>
        /// Constructor for SaveState.
        /// </summary>
        public SaveState()
        {
            // protobuf-net can skip this constructor when it rebuilds the object, so a missing
            // dictionary entry on load should not be ruled out.
            m_sceneSaveData = new Dictionary<string, SceneStorage>();
        }

        /// <summary>
        /// Copy constructor for SaveState. Does not retain any history when
        /// magically transporting the player through time and space. Any
        /// non-default constructor will have this affect. Copy constructor
        /// may create round-trip serialization issues because name will be lost.
        /// </summary>
        /// <param name="source">Source SaveState that will be copied.</param>
        public SaveState(SaveState source)
        {
            m_sceneSaveData = new Dictionary<string, SceneStorage>();
            // Only customizations, horse data, and scene storage carry over; player, dialogue,
            // fast travel, and fetch quest data start out null.
            CopyPassiveData(source);
        }

        /// <summary>
        /// Sets customization save data for the given player class.
        /// </summary>
        /// <param name="playerClass">PlayerClassType to set customization for</param>
        /// <param name="saveData">CustomizationSaveData to set</param>
        public void SetCustomization(PlayerClassType playerClass, CustomizationSaveData saveData)
        {
            switch(playerClass)
            {
                case PlayerClassType.Warrior:
                    warriorCustomization = saveData;
                    break;
                case PlayerClassType.Ranger:
                    rangerCustomization = saveData;
                    break;
                case PlayerClassType.Mage:
                    mageCustomization = saveData;
                    break;
                // None and other values are ignored silently.
                default:
                    break;
            }
        }

        /// <summary>
        /// Gets customization save data for the given player class
        /// </summary>
        /// <param name="playerClass">PlayerClassType to get customization from</param>
        /// <returns>CustomizationSaveData object</returns>
        public CustomizationSaveData GetCustomization(PlayerClassType playerClass)
        {
            switch(playerClass)
            {
                case PlayerClassType.Warrior:
                    return warriorCustomization;
                case PlayerClassType.Ranger:
                    return rangerCustomization;
                case PlayerClassType.Mage:
                    return mageCustomization;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Adds scene storage to the save, replacing any existing storage for the same collector.
        /// </summary>
        /// <param name="dataCollector">SceneDataCollector object</param>
        /// <param name="saveData">SceneStorage object</param>
        public void SetSceneData(SceneDataCollector dataCollector, SceneStorage saveData)
        {
            // Keyed by collector ID, so two collectors sharing an ID overwrite each other's
            // storage.
            if (!m_sceneSaveData.ContainsKey(dataCollector.ID))
            {
                m_sceneSaveData.Add(dataCollector.ID, saveData);
            }
            else
            {
                m_sceneSaveData[dataCollector.ID] = saveData;
            }
        }

        /// <summary>
        /// Gets SceneStorage object from save data.
        /// </summary>
        /// <param name="dataCollector">SceneDataCollector object</param>
        /// <returns>SceneStorage object</returns>
        public SceneStorage GetSceneData(SceneDataCollector dataCollector)
        {
            SceneStorage storage = null;
            // A missing key returns null rather than throwing, so callers must handle a scene that
            // has never been saved.
            if (m_sceneSaveData.TryGetValue(dataCollector.ID, out storage))
            {
                return storage;
            }
            return null;
        }

        /// <summary>
        /// Remove scene data from the save state
        /// </summary>
        /// <param name="dataCollector">SceneDataCollector object</param>
        public void DiscardSceneData(SceneDataCollector dataCollector)
        {
            // Removing a key that is not present is a harmless no-op.
            m_sceneSaveData.Remove(dataCollector.ID);
        }

        /// <summary>
        /// Deletes all save data.
        /// </summary>
        public void Clear()
        {
            m_sceneSaveData.Clear();
            warriorCustomization = null;
            rangerCustomization = null;
            mageCustomization = null;
            playerStorage = null;

            dialogueSystemData = null;

            horseSaveData = null;

			fastTravelSaveData = null;

            fetchQuestTrackingSaveData = null;
        }

        /// <summary>
        /// Copies passive save state data across scene loads.
        /// </summary>
        /// <param name="source"></param>
        private void CopyPassiveData( SaveState source )
        {
            warriorCustomization = source.warriorCustomization;
            rangerCustomization = source.rangerCustomization;
            mageCustomization = source.mageCustomization;
            horseSaveData = source.horseSaveData;

            foreach (KeyValuePair<string, SceneStorage> iter in source.m_sceneSaveData)
            {
                // Copies the SceneStorage references, not the objects, so both states share and
                // can change the same scene storage.
                m_sceneSaveData.Add(iter.Key, iter.Value);
            }
        }
    }
}
