using ProtoBuf;

/// <summary>
/// One slot of items: its kind, its id (-1 when the slot is empty) and how many it holds. A struct,
/// so slots are filled in place.
/// </summary>
[System.Serializable]
[ProtoContract]
public struct ItemStack
{
    [ProtoMember(1)] public ItemType itemType;
    [ProtoMember(2)] public int id;
    [ProtoMember(3)] public int stackSize;
}
