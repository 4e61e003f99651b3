using System;
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

namespace Beldavik.Saving
{
    // The save-data classes that SaveState, PlayerStorage and ComponentStorage name, with the
    // fields their users write and read. The tag numbers are stored in saves and must not change.
    // Those that no code fills yet (customization, fetch quests, colliders) hold nothing so far.

    [Serializable]
    [ProtoContract]
    public class CustomizationSaveData
    {
    }

    [Serializable]
    [ProtoContract]
    public class FetchQuestTrackingSystemSaveData
    {
    }

    [Serializable]
    [ProtoContract]
    public class FastTravelSaveData
    {
        [ProtoMember(1)]
        public List<int> unlockedFastTravelPoints;
    }

    [Serializable]
    [ProtoContract]
    public class HorseSaveData
    {
        [ProtoMember(1)]
        public string resourcePath;

        [ProtoMember(2)]
        public Vector3 position;

        [ProtoMember(3)]
        public Quaternion rotation;

        [ProtoMember(4)]
        public string sceneName;

        [ProtoMember(5)]
        public HorseSwimmingSaveData swimmingSaveData;
    }

    [Serializable]
    [ProtoContract]
    public class HorseSwimmingSaveData
    {
        [ProtoMember(1)]
        public string waterVolumeID;

        [ProtoMember(2)]
        public float desiredDepth;
    }

    [Serializable]
    [ProtoContract]
    public class InventorySaveData
    {
        [ProtoMember(1)]
        public int gold;

        [ProtoMember(2)]
        public int usableItemPageCount;

        [ProtoMember(3)]
        public ItemStack[] usableItems;

        [ProtoMember(4)]
        public int equipableItemPageCount;

        [ProtoMember(5)]
        public ItemStack[] equipableItems;
    }

    [Serializable]
    [ProtoContract]
    public class GlobalItemShopSaveData
    {
        [ProtoMember(1)]
        public int[] itemCountPerTier;

        [ProtoMember(2)]
        public List<ItemStack> items;

        [ProtoMember(3)]
        public int currentTier;
    }

    [Serializable]
    [ProtoContract]
    public class ItemContainerSaveData : ComponentStorage
    {
        [ProtoMember(1)]
        public int pageCount;

        [ProtoMember(2)]
        public ItemStack[] items;
    }

    [Serializable]
    [ProtoContract]
    public class ItemShopSaveData : ComponentStorage
    {
        [ProtoMember(1)]
        public int pageCount;

        [ProtoMember(2)]
        public ItemStack[] items;
    }

    [Serializable]
    [ProtoContract]
    public class ColliderSaveData : ComponentStorage
    {
    }

    [Serializable]
    [ProtoContract]
    public class LockedDoorSaveData : ComponentStorage
    {
        [ProtoMember(1)]
        public bool isLocked;
    }

    /// <summary>
    /// One entry per spawn slot in each array.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class DynamicCharacterSpawnSaveData : ComponentStorage
    {
        [ProtoMember(1)]
        public int[] health;

        [ProtoMember(2)]
        public float[] cooldown;

        [ProtoMember(3)]
        public float[] normalizedHealth;

        [ProtoMember(4)]
        public Vector3[] position;

        [ProtoMember(5)]
        public Quaternion[] rotation;

        [ProtoMember(6)]
        public bool[] isSpawned;

        [ProtoMember(7)]
        public bool[] isPositionSaved;
    }
}
