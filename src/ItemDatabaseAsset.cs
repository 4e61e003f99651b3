using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Data asset that holds every item definition, and the ids of the items the game names itself.
/// </summary>
[CreateAssetMenu(menuName = "Item Database")]
public class ItemDatabaseAsset : ScriptableObject
{
    public List<UsableItem> usableItems;
    public List<EquipableItem> equipableItems;
    [ItemID(ItemType.Equipable)]
    public int fistsItemID;
    [ItemID(ItemType.Usable)]
    public int healthPotionItemID;
    [ItemID(ItemType.Usable)]
    public int energyPotionItemID;
}
