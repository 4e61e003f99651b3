/*
 * Base protobuf-net contract for per-component save data. Each ProtoInclude tag lets a serialized
 * ComponentStorage carry and restore its concrete subtype, and every subtype shares savePass as
 * member 1.
 */
using System;
using UnityEngine;
using ProtoBuf;

namespace Beldavik.Saving
{
    /// <summary>
    /// Include tags must stay unique and unchanged, or stored data decodes to the wrong subtype.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(10, typeof(TransformSaveData))]
    [ProtoInclude(20, typeof(ItemContainerSaveData))]
    [ProtoInclude(30, typeof(ItemShopSaveData))]
    [ProtoInclude(40, typeof(DynamicCharacterSpawnSaveData))]
    [ProtoInclude(50, typeof(LockedDoorSaveData))]
    [ProtoInclude(60, typeof(LootItemSaveData))]
    [ProtoInclude(70, typeof(ColliderSaveData))]
    [ProtoInclude(80, typeof(PickupLootSaveData))]
    [ProtoInclude(90, typeof(PickupPlantSaveData))]
    [Serializable]
    public class ComponentStorage
    {
        [ProtoMember(1)]
        public SavePass savePass;
    }
}
