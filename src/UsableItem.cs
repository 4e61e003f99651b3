using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// The UsableItem class defines an instance of an item. Data in this class is not intended
/// for editing, and will be overwritten by an ItemFromDatabase on execution. If extended, this
/// class should be kept serializable for use with the asset bundle system.
/// </summary>
[System.Serializable]
public class UsableItem
{
    [MinValue(0)]
    public int id;
    public Sprite inventoryIcon;
    public Sprite screenSlotIcon;
    public Sprite equipSlotIcon;
    public string inventorySoundGroup;
    public string inventoryUseSoundGroup;
    public string equipSoundGroup;
    /// <summary>
    /// Only applies to types for which HasCooldown is true; compared against LastUseTime.
    /// </summary>
    public int cooldown = 0;
    /// <summary>
    /// Keeps values serialized under the old field name loading into goldPrice.
    /// </summary>
    [FormerlySerializedAs("price")]
    public int goldPrice = 0;
    public int gemPrice = 0;
    public ItemPriceType onlinePriceType;
    
    [Header("General")]
    public string name = string.Empty;
    public string displayName = string.Empty;
    [Multiline]
    public string description = string.Empty;
    /// <summary>
    /// Default is 15 items per inventory slot.
    /// </summary>
    public int maxStackSize = 15;
    [MinValue(1)]
    public int requiredLevel = 1;
    
    public UsableType type;
    
    // Consumable
    [Header("Health")]
    public int health = 0;
    public int energy = 0;
    [Header("Buff")]
    public int buffAttackPower;
    public int buffSpellPower;
    public int buffArmor;
    public int buffMagicResistance;
    [MinValue(1)]
    public float buffDuration = 1.0f;
    
    // Air Bottle
    [Range(0, 100)]
    [Header("Swimming")]
    public int airRestore = 0;

    // Quest Item
    [Header("Quest")]
    public string actorName = string.Empty;
    public string actorField = string.Empty;
    
    // World Map Key
    [Header("World Map Key")]
    public string worldMapKeyID = string.Empty;
    
    // Mount
    [Header("Mount")]
    public string mountPrefabPath = string.Empty;
    
    [Header("Requirements")]
    public bool restrictByClass;
    [FormerlySerializedAs("classType")]
    public PlayerClassType requiredClass;
    
    // Consumable
    public bool HasCooldown
    {
        // Same set as CanBeUsed; a type added to one usually belongs in the other.
        get { return type == UsableType.HealthPotion || type == UsableType.BuffPotion || type == UsableType.DoubleGold || type == UsableType.DoubleXP || type == UsableType.AirPotion; }
    }
    
    public bool CanRequireLevel
    {
        // Quest items, world map keys and gold ignore requiredLevel.
        get { return type != UsableType.QuestItem && type != UsableType.WorldMapKey && type != UsableType.Gold; }
    }
    public bool CanBeStoredInContainer
    {
        get { return type != UsableType.QuestItem && type != UsableType.WorldMapKey && type != UsableType.Gold; }
    }
    public bool CanBeUsed
    {
        get { return type == UsableType.HealthPotion || type == UsableType.BuffPotion || type == UsableType.DoubleGold || type == UsableType.DoubleXP || type == UsableType.AirPotion; }
    }
    public bool CanBeEquipped
    {
        // Mounts can be equipped but not used, unlike the other equipable types here.
        get { return type == UsableType.HealthPotion || type == UsableType.BuffPotion || type == UsableType.DoubleGold || type == UsableType.DoubleXP || type == UsableType.Mount || type == UsableType.AirPotion; }
    }
    public bool CanBeSold
    {
        // Junk can only be sold; quest items, map keys and gold never can.
        get { return type == UsableType.HealthPotion || type == UsableType.BuffPotion || type == UsableType.DoubleGold || type == UsableType.DoubleXP || type == UsableType.Mount || type == UsableType.Junk || type == UsableType.AirPotion; }
    }
    public bool CanBeDropped
    {
        // Quest items, map keys and gold can never leave the inventory by dropping or destroying.
        get { return type != UsableType.QuestItem && type != UsableType.WorldMapKey && type != UsableType.Gold; }
    }
    public bool CanBeDestroyed
    {
        get { return type != UsableType.QuestItem && type != UsableType.WorldMapKey && type != UsableType.Gold; }
    }
    
    /// <summary>
    /// Stores the last time the item was used, so we can apply a cooldown to this item if the ItemType is Consumable.
    /// </summary>
    public float LastUseTime { get; set; }
}
