using UnityEngine;

/// <summary>
/// Marks an int field as the id of an item of the given kind, for the inspector's item picker.
/// </summary>
public class ItemIDAttribute : PropertyAttribute
{
    public readonly ItemType itemType;

    public ItemIDAttribute(ItemType itemType)
    {
        this.itemType = itemType;
    }
}
