using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// The EquipableItem class defines an instance of an item stat sheet. Data in this
/// class is not intended for editing, and will be overwritten by an
/// ItemFromDatabase on execution. If extended, this class should be kept serializable for
/// use with the asset bundle system.
/// </summary>
[System.Serializable]
public class EquipableItem
{
    [MinValue(0)]
    public int id;

    /// <summary>
    /// Keeps values serialized under the old field name loading into goldPrice.
    /// </summary>
    [FormerlySerializedAs("price")]
    public int goldPrice = 0;
    public int gemPrice = 0;
    public ItemPriceType onlinePriceType;

    public Sprite inventoryIcon;
    public Sprite equipSlotIcon;
    public string inventorySoundGroup;
    public string equipSoundGroup;
    
    [Header("General")]
    public string name = string.Empty;
    public string displayName = string.Empty;
    [Multiline]
    public string description = string.Empty;
    
    [Header("Requirements")]
    [MinValue(1)]
    public int requiredLevel = 1;
    /// <summary>
    /// Unlike UsableItem, class restriction is on by default for equipment.
    /// </summary>
    public bool restrictByClass = true;
    [FormerlySerializedAs("classType")]
    public PlayerClassType requiredClass;
    
    public EquipableType type;                          // Type of item, used for different Item processing
    public EquipmentTier tier;                          // The tier of the item (yellow, blue, green, white)
    
    [Header("Stats")]
    public IntRange physicalDamage;
    public IntRange magicalDamage;
    public int fireDamage;
    public int iceDamage;
    public int earthDamage;
    public int lightningDamage;
    public int attackPower;
    public int attackSpeed;
    public int spellPower;
    public int armor;
    public int magicResistance;
    public int healthRegeneration;
    public int energyRegeneration;
    public int lifeOnHit;
    public int healthBonus;
    public int energyBonus;
    public int criticalDamage;
    [Range(0, 100)]
    public int criticalChance;
    [Range(0, 100)]
    public int staggerChance;
    [Range(0, 100)]
    public int blockReduction;
    [Range(0, 100)]
    public int fireResistance;
    [Range(0, 100)]
    public int iceResistance;
    [Range(0, 100)]
    public int earthResistance;
    [Range(0, 100)]
    public int lightningResistance;
    [Range(0, 100)]
    public int stunResistance;
    [Range(0, 100)]
    public int staggerResistance;
    [Range(0, 100)]
    public int poisonResistance;
    
    [Header("Armor Properties")]
    public string maleAvatarSlotPath;                  // Path where the equipment can be loaded from
    public string femaleAvatarSlotPath;
    
    [Header("Weapon Properties")]
    public bool dualWield;                      // If this item can be dual wielded
    public bool twoHanded;                      // If this item requires two hands to wield
    public bool isPassive;                      // If this item is a passible skill that requires special treatment
    
    public string weaponModelPath;        // Path of the weapon model to load
    [FormerlySerializedAs("attackPrefabPath")]
    public string projectilePrefabPath;         // Path of the attack prefab to instantiate
    
    public string aimTransform;                 // Name of the transform that rotates around to match the player aim
    /// <summary>
    /// Ranged weapons use (1, 1, -1) and melee (0, 1, 0), per the field comment.
    /// </summary>
    public Vector3 aimAxis;                     // The axis of the weapon game object rotation. (1, 1, -1) for ranged weapons and (0, 1, 0) for melee
    
    /// <summary>
    /// Renamed from mount slot to holster socket; the attribute keeps old serialized data.
    /// </summary>
    [FormerlySerializedAs("primaryMountSlot")]
    public WeaponSocket primaryHolsterSocket;
    [FormerlySerializedAs("primaryHandSlot")]
    public WeaponSocket primaryHandSocket;
    [FormerlySerializedAs("secondaryMountSlot")]
    public WeaponSocket secondaryHolsterSocket;
    [FormerlySerializedAs("secondaryHandSlot")]
    public WeaponSocket secondaryHandSocket;
    
    // Equipable
    public bool IsFists
    {
        get { return type == EquipableType.Fists; }
    }
    
    // Weapon
    public bool IsWeapon
    {
        get { return type == EquipableType.Sword || type == EquipableType.Bow || type == EquipableType.Staff || type == EquipableType.SpellBook || type == EquipableType.Rifle; }
    }
    public bool IsMeleeWeapon
    {
        get { return type == EquipableType.Sword; }
    }
    public bool IsRangedWeapon
    {
        get { return type == EquipableType.Bow || type == EquipableType.Staff || type == EquipableType.SpellBook || type == EquipableType.Rifle; }
    }
    
    // Armor
    public bool IsArmor
    {
        // Shields are excluded from armor and tested by IsShield instead.
        get { return type == EquipableType.Torso || type == EquipableType.Helmet  || type == EquipableType.Trousers || type == EquipableType.Boots || type == EquipableType.Gloves || type == EquipableType.Shoulders; }
    }
    public bool IsShield
    {
        get { return type == EquipableType.Shield; }
    }
    
    // Jewelry
    public bool IsJewelry
    {
        get { return type == EquipableType.Neckless; }
    }
}
