using System;
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

namespace Beldavik.Saving
{
    // The save-data classes that SaveState, PlayerStorage and ComponentStorage name, with the
    // fields their users write and read. The tag numbers are stored in saves and must not change.
    // Those that no code fills yet (fetch quests, colliders) hold nothing so far.

    /// <summary>
    /// A class's avatar as the player made it: the gender, the index of each choice in the
    /// customization set (body, face, hair, beard and their colours) and the value of each slider
    /// of the body and face.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class CustomizationSaveData
    {
        [ProtoMember(1)] public PlayerGender gender;
        [ProtoMember(2)] public int bodyType;
        [ProtoMember(3)] public int bodyTone;
        [ProtoMember(4)] public int faceType;
        [ProtoMember(5)] public int eyebrows;
        [ProtoMember(6)] public int faceMarkings;
        [ProtoMember(7)] public int hairType;
        [ProtoMember(8)] public int hairColor;
        [ProtoMember(9)] public int beardType;
        [ProtoMember(10)] public int beardColor;
        [ProtoMember(11)] public float breastSize;
        [ProtoMember(12)] public float upperWeight;
        [ProtoMember(13)] public float lowerWeight;
        [ProtoMember(14)] public float waist;
        [ProtoMember(15)] public float noseSize;
        [ProtoMember(16)] public float noseInclination;
        [ProtoMember(17)] public float jawSize;
        [ProtoMember(18)] public float mouthSize;
        [ProtoMember(19)] public float height;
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
