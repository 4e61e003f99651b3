/*
 * These are the protobuf contracts for the save data, and each ProtoMember number is that field's
 * tag. The classes that derive from ComponentStorage are the entries of
 * GameObjectStorage.components, keyed by component index. The others are nested under
 * PlayerStorage or stand alone, as RuntimeObjectSaveData and HorseSaveData do. Vector2, Vector3
 * and Quaternion fields can only be written because ProtobufDataSerializer maps those engine types
 * field by field in its type model. [Serializable] also lets the BinaryFormatter handle these
 * types.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

namespace Beldavik.Saving
{
    /// <summary>
    /// LootItemSaveData (loot_item_save_data)
    /// </summary>
    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class LootItemSaveData : ComponentStorage
    {
        /// <summary>
        /// A variable to store if the pap has been looted
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public bool hasBeenLooted;
    }

    /// <summary>
    /// PickupLootSaveData (pickup_loot_save_data)
    /// </summary>
    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class PickupLootSaveData : ComponentStorage
    {
        /// <summary>
        /// A variable to store if the pap has been looted
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public bool hasBeenLooted;
    }

    /// <summary>
    /// PickupPlantSaveData (pickup_plant_save_data)
    /// </summary>
    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class PickupPlantSaveData : ComponentStorage
    {
        /// <summary>
        /// protobuf-net leaves out fields that hold their zero value, and on load they keep the
        /// value set by the initializer. Both initializers here are zero, so an omitted field reads
        /// back the same.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public bool isHarvested = false;

        [ProtoBuf.ProtoMember(2)]
        public float harvestTime = 0;
    }

    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class PlayerClassManagerSaveData
    {
        [ProtoBuf.ProtoMember(1)]
        public bool isRangerClassUnlocked;

        [ProtoBuf.ProtoMember(2)]
        public bool isMageClassUnlocked;
    }

    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class PlayerClassSaveData
    {
        /// <summary>
        /// IsRequired makes a zero be written. Without it, a saved strength of 0 would be left out
        /// of the stream, and on load the constructor would set it to -1, so 0 would come back as
        /// -1. Each -1 field below carries IsRequired for the same reason.
        /// </summary>
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        public int strength = -1;

        [ProtoBuf.ProtoMember(2, IsRequired = true)]
        public int magic = -1;

        [ProtoBuf.ProtoMember(3, IsRequired = true)]
        public int dexterity = -1;

        [ProtoBuf.ProtoMember(4, IsRequired = true)]
        public int defence = -1;

        [ProtoBuf.ProtoMember(5, IsRequired = true)]
        public int vitality = -1;

        [ProtoBuf.ProtoMember(6, IsRequired = true)]
        public int recovery = -1;

        [ProtoBuf.ProtoMember(7, IsRequired = true)]
        public int health = -1;

        [ProtoBuf.ProtoMember(8, IsRequired = true)]
        public int energy = -1;

        [ProtoBuf.ProtoMember(9, IsRequired = true)]
        public int attributePoints = -1;

        [ProtoBuf.ProtoMember(10, IsRequired = true)]
        public int weapon = -1;

        [ProtoBuf.ProtoMember(11, IsRequired = true)]
        public int quickSwapWeapon = -1;

        [ProtoBuf.ProtoMember(12, IsRequired = true)]
        public int torso = -1;

        [ProtoBuf.ProtoMember(13, IsRequired = true)]
        public int helmet = -1;

        [ProtoBuf.ProtoMember(14, IsRequired = true)]
        public int trousers = -1;

        [ProtoBuf.ProtoMember(15, IsRequired = true)]
        public int boots = -1;

        [ProtoBuf.ProtoMember(16, IsRequired = true)]
        public int gloves = -1;

        [ProtoBuf.ProtoMember(17, IsRequired = true)]
        public int shoulders = -1;

        [ProtoBuf.ProtoMember(18, IsRequired = true)]
        public int shield = -1;

        [ProtoBuf.ProtoMember(19, IsRequired = true)]
        public int quiver = -1;

        [ProtoBuf.ProtoMember(20, IsRequired = true)]
        public int necklace = -1;

        [ProtoBuf.ProtoMember(21, IsRequired = true)]
        public int ring = -1;

        [ProtoBuf.ProtoMember(22, IsRequired = true)]
        public int primaryUsable = -1;

        [ProtoBuf.ProtoMember(23, IsRequired = true)]
        public int secondaryUsable = -1;

        [ProtoBuf.ProtoMember(24, IsRequired = true)]
        public int mount = -1;

        /// <summary>
        /// Left null when not written. protobuf-net writes no elements for an empty array, so an
        /// empty skills array also loads back as null.
        /// </summary>
        [ProtoBuf.ProtoMember(25)]
        public int[] skills = null;

        [ProtoBuf.ProtoMember(26)]
        public Buff[] buffs = null;

        /// <summary>
        /// Deserialization builds the object with this constructor first, so any field absent from
        /// the stream ends up with these values: -1 for the ints and null for the arrays.
        /// </summary>
        public PlayerClassSaveData()
        {
            Debug.Log("Save data const");
            strength = -1;
            magic = -1;

            dexterity = -1;
            defence = -1;

            vitality = -1;
            recovery = -1;

            health = -1;
            energy = -1;
            attributePoints = -1;

            weapon = -1;
            quickSwapWeapon = -1;
            torso = -1;
            helmet = -1;
            trousers = -1;
            boots = -1;
            gloves = -1;
            shoulders = -1;
            shield = -1;

            quiver = -1;
            necklace = -1;
            ring = -1;

            primaryUsable = -1;
            secondaryUsable = -1;

            mount = -1;
            skills = null;
            buffs = null;
        }
    }

    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class PlayerStorage
    {
        /// <summary>
        /// IsRequired makes the enum be written even at its zero value.
        /// </summary>
        [ProtoBuf.ProtoMember(1, IsRequired = true)]
        public PlayerClassType startClass;

        [ProtoBuf.ProtoMember(2, IsRequired = true)]
        public SavePass savePass;
    
        /// <summary>
        /// Needs the Vector3 mapping added to ProtobufDataSerializer's model; the Quaternion below
        /// needs its own mapping in the same way.
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        public Vector3 position;

        [ProtoBuf.ProtoMember(4)]
        public Quaternion rotation;

        [ProtoBuf.ProtoMember(5)]
        public int level;

        [ProtoBuf.ProtoMember(6)]
        public int experience;

        /// <summary>
        /// Each class keeps its own stats and equipment in its own field, apart from the class the
        /// player started as.
        /// </summary>
        [ProtoBuf.ProtoMember(7)]
        public PlayerClassSaveData warriorSaveData;

        [ProtoBuf.ProtoMember(8)]
        public PlayerClassSaveData rangerSaveData;

        [ProtoBuf.ProtoMember(9)]
        public PlayerClassSaveData mageSaveData;

        [ProtoBuf.ProtoMember(10)]
        public InventorySaveData inventorySaveData;

        [ProtoBuf.ProtoMember(11)]
        public SimpleRpgCameraSaveData mainCameraSaveData;

        [ProtoBuf.ProtoMember(12)]
        public SkillSaveData skillSaveData;

        [ProtoBuf.ProtoMember(13)]
        public bool isInCombatStance;

        [ProtoBuf.ProtoMember(14)]
        public bool isRiding;

        [ProtoBuf.ProtoMember(15)]
        public WorldMoverSaveData worldMoverSaveData;

        [ProtoBuf.ProtoMember(16)]
        public GlobalItemShopSaveData globalItemShopSaveData;

        [ProtoBuf.ProtoMember(17)]
        public PlayerClassManagerSaveData playerClassManagerSaveData;

        /// <summary>
        /// The player's swimming state. HorseSwimmingSaveData has the same first two fields and no
        /// airSupply.
        /// </summary>
        [ProtoBuf.ProtoMember(19)]
        public PlayerSwimmingSaveData swimSaveData;
    }

    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class PlayerSwimmingSaveData
    {
        [ProtoBuf.ProtoMember(1)]
        public string waterVolumeID;

        [ProtoBuf.ProtoMember(2)]
        public float desiredDepth;

        [ProtoBuf.ProtoMember(3)]
        public float airSupply;
    }

    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class RuntimeObjectSaveData
    {
        /// <summary>
        /// Names the prefab in the ResourceCollection, as RuntimeDataCollector.ResourceID does, so
        /// the object can be spawned again before its storage is restored.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public string resourceID;

        /// <summary>
        /// The RuntimeStorage returned by RuntimeDataCollector.Collect;
        /// RuntimeDataCollector.Restore ignores a null one.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public RuntimeStorage storage;
    }

    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class SimpleRpgCameraSaveData
    {
        [ProtoBuf.ProtoMember(1)]
        public Vector3 position;

        [ProtoBuf.ProtoMember(2)]
        public Quaternion rotation;

        [ProtoBuf.ProtoMember(3)]
        public float wantedDistance;

        [ProtoBuf.ProtoMember(4)]
        public int currentPreset;

        [ProtoBuf.ProtoMember(5)]
        public Vector2 inputRotation;

        [ProtoBuf.ProtoMember(6)]
        public Vector2 targetOffset;

        [ProtoBuf.ProtoMember(7)]
        public SavePass savePass;
    }

    /// <summary>
    /// SkillSaveData
    /// </summary>
    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class SkillSaveData
    {
        /// <summary>
        /// Each array stays null when it was null or empty at save time, since protobuf-net writes
        /// nothing for either case.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public int[] warriorSkillRanks = null;

        [ProtoBuf.ProtoMember(2)]
        public int[] rangerSkillRanks = null;

        [ProtoBuf.ProtoMember(3)]
        public int[] mageSkillRanks = null;

        [ProtoBuf.ProtoMember(4)]
        public float[] warriorSkillCooldowns = null;

        [ProtoBuf.ProtoMember(5)]
        public float[] rangerSkillCooldowns = null;

        [ProtoBuf.ProtoMember(6)]
        public float[] mageSkillCooldowns = null;
    }

    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class TransformSaveData : ComponentStorage
    {
        /// <summary>
        /// These are local values, relative to the parent, so restoring them gives the same result
        /// only under the same parent.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public Vector3 localPosition;

        [ProtoBuf.ProtoMember(2)]
        public Vector3 localScale;

        [ProtoBuf.ProtoMember(3)]
        public Quaternion localRotation;
    }

    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class WorldMoverSaveData
    {
        [ProtoBuf.ProtoMember(1)]
        public float xCurrentTile;

        [ProtoBuf.ProtoMember(2)]
        public float yCurrentTile;

        [ProtoBuf.ProtoMember(3)]
        public float zCurrentTile;

        /// <summary>
        /// A Vector3, so it relies on the same model mapping as the positions above.
        /// </summary>
        [ProtoBuf.ProtoMember(4)]
        public Vector3 currentMove;
    }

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
        /// <summary>
        /// Fields at zero are not written, and since a new instance also starts at zero they load
        /// back unchanged.
        /// </summary>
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
        /// <summary>
        /// protobuf-net creates the list on load only when it has elements, so an empty list or one
        /// that was never filled reads back as null.
        /// </summary>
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

        /// <summary>
        /// A nested message: null when the horse was saved without swimming data.
        /// </summary>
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

        /// <summary>
        /// ItemStack elements are written through their own contract. A null array and an empty
        /// array both load back as null.
        /// </summary>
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
        /// <summary>
        /// itemCountPerTier is an array and items is a list; both load back as null when empty.
        /// </summary>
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
        /// <summary>
        /// These fields use the same tags as ItemShopSaveData's, but the two are separate classes,
        /// so each needs its own subtype registration wherever ComponentStorage lists its subtypes.
        /// </summary>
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
        /// <summary>
        /// False is the zero value, so an unlocked door writes no field and loads back as false.
        /// </summary>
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
        /// <summary>
        /// Index i of every array describes the same slot, so all the arrays need the same length
        /// for a slot's values to line up on load.
        /// </summary>
        [ProtoMember(1)]
        public int[] health;

        [ProtoMember(2)]
        public float[] cooldown;

        [ProtoMember(3)]
        public float[] normalizedHealth;

        /// <summary>
        /// These Vector3 and Quaternion arrays use the same model mappings as the single fields
        /// above.
        /// </summary>
        [ProtoMember(4)]
        public Vector3[] position;

        [ProtoMember(5)]
        public Quaternion[] rotation;

        [ProtoMember(6)]
        public bool[] isSpawned;

        /// <summary>
        /// The elements of a bool array are written even when false, so each slot keeps its own
        /// value.
        /// </summary>
        [ProtoMember(7)]
        public bool[] isPositionSaved;
    }
}
