using System;
using Beldavik.Saving;

/// <summary>
/// The player's part of a save, SaveState.playerStorage: the player registers with the save
/// system while enabled, takes its state back from the session on its first frame and fills the
/// storage at each save: position and rotation (given back only by a loaded game, an active pass,
/// since a passive one comes from the scene left behind), level and experience, the inventory, the
/// skills' ranks and cooldowns, the gem shop's stock, and each class's health, energy, equipment,
/// skills by slot and the buffs that can be saved, then the classes unlocked and the class played
/// (a class still locked is not chosen).
/// </summary>
public partial class PlayerController : ISaveDataCollector
{
    /// <summary>
    /// True once the player has taken back its saved state.
    /// </summary>
    public bool IsFullyInitialized { get; private set; }

    /// <summary>
    /// The game can't be saved during a fight.
    /// </summary>
    public bool CanGameBeSaved
    {
        get
        {
            CombatController combat = GetComponent<CombatController>();
            return combat == null || !combat.IsInCombat;
        }
    }

    private void OnEnable()
    {
        SaveSystem.Register(this);
    }

    private void OnDisable()
    {
        SaveSystem.Unregister(this);
    }

    private void Start()
    {
        SaveSystem.RestoreData(this);
        IsFullyInitialized = true;
    }

    public void Collect(SaveState saveState, SavePass savePass)
    {
        PlayerStorage storage = new PlayerStorage();
        storage.savePass = savePass;
        storage.position = transform.position;
        storage.rotation = transform.rotation;
        storage.level = Character.Level;
        storage.experience = Character.Experience;
        PlayerClassManager classes = GetComponent<PlayerClassManager>();
        if (classes != null)
        {
            storage.startClass = classes.CurrentClass.Type;
            storage.warriorSaveData = SaveClass(classes.Warrior);
            storage.rangerSaveData = SaveClass(classes.Ranger);
            storage.mageSaveData = SaveClass(classes.Mage);
            storage.playerClassManagerSaveData = classes.Save();
        }
        if (Inventory != null)
        {
            storage.inventorySaveData = Inventory.Save();
        }
        if (GetComponent<SkillManager>() != null)
        {
            storage.skillSaveData = GetComponent<SkillManager>().Save();
        }
        if (GemItemShop != null)
        {
            storage.globalItemShopSaveData = GemItemShop.Save();
        }
        saveState.playerStorage = storage;
    }

    public void Restore(SaveState saveState)
    {
        PlayerStorage storage = saveState.playerStorage;
        if (storage != null)
        {
            if (storage.savePass == SavePass.Active)
            {
                transform.position = storage.position;
                transform.rotation = storage.rotation;
            }
            Character.Restore(storage.level, storage.experience);
            if (storage.inventorySaveData != null)
            {
                Inventory.Load(storage.inventorySaveData);
            }
            if (storage.skillSaveData != null)
            {
                GetComponent<SkillManager>().Load(storage.skillSaveData);
            }
            if (GemItemShop != null)
            {
                GemItemShop.Load(storage.globalItemShopSaveData);
            }
            PlayerClassManager classes = GetComponent<PlayerClassManager>();
            if (storage.warriorSaveData != null)
            {
                RestoreClass(classes.Warrior, storage.warriorSaveData);
                RestoreClass(classes.Ranger, storage.rangerSaveData);
                RestoreClass(classes.Mage, storage.mageSaveData);
                if (storage.playerClassManagerSaveData != null)
                {
                    classes.Load(storage.playerClassManagerSaveData);
                }
                classes.ChangeClass(storage.startClass);
            }

            // applied once, as the scene's collectors do
            saveState.playerStorage = null;
        }
    }

    private static PlayerClassSaveData SaveClass(PlayerClass playerClass)
    {
        PlayerClassSaveData data = new PlayerClassSaveData();
        data.health = playerClass.Health;
        data.energy = playerClass.Energy;
        for (PlayerEquipSlotType slot = 0; slot < PlayerEquipSlotType.PrimaryUsable; slot++)
        {
            EquipableItem item = playerClass.GetEquippedItem(slot);
            EquippedID(data, slot) = item != null ? item.id : Inventory.EMPTY_ID;
        }
        data.primaryUsable = playerClass.primaryUsable != null ? playerClass.primaryUsable.id : Inventory.EMPTY_ID;
        data.secondaryUsable = playerClass.secondaryUsable != null ? playerClass.secondaryUsable.id : Inventory.EMPTY_ID;
        data.mount = playerClass.mount != null ? playerClass.mount.id : Inventory.EMPTY_ID;
        data.skills = Array.ConvertAll(playerClass.skills ?? new Skill[0], skill => skill != null ? skill.ID : SkillManager.EMPTY_ID);
        data.buffs = Array.FindAll(playerClass.Buffs, buff => buff.CanBeSaved);
        return data;
    }

    /// <summary>
    /// The equipment first, since it changes the maximum health and energy.
    /// </summary>
    private static void RestoreClass(PlayerClass playerClass, PlayerClassSaveData data)
    {
        for (PlayerEquipSlotType slot = 0; slot < PlayerEquipSlotType.PrimaryUsable; slot++)
        {
            EquipableItem item = ItemDatabase.GetEquipable(EquippedID(data, slot));
            if (item != null)
            {
                PlayerEquipUtils.EquipItem(playerClass, slot, item);
            }
            else
            {
                PlayerEquipUtils.UnquipItem(playerClass, slot);
            }
        }
        playerClass.primaryUsable = ItemDatabase.GetUsable(data.primaryUsable);
        playerClass.secondaryUsable = ItemDatabase.GetUsable(data.secondaryUsable);
        playerClass.mount = ItemDatabase.GetUsable(data.mount);
        for (int i = 0; data.skills != null && i < data.skills.Length && i < playerClass.skills.Length; i++)
        {
            playerClass.skills[i] = SkillDatabase.GetSkill(playerClass.Type, data.skills[i]);
        }
        foreach (Buff buff in data.buffs ?? new Buff[0])
        {
            playerClass.AddBuff(buff);
        }
        playerClass.Health = data.health;
        playerClass.Energy = data.energy;
    }

    private static ref int EquippedID(PlayerClassSaveData data, PlayerEquipSlotType slot)
    {
        switch (slot)
        {
            case PlayerEquipSlotType.Weapon: return ref data.weapon;
            case PlayerEquipSlotType.QuickSwapWeapon: return ref data.quickSwapWeapon;
            case PlayerEquipSlotType.Torso: return ref data.torso;
            case PlayerEquipSlotType.Helmet: return ref data.helmet;
            case PlayerEquipSlotType.Trousers: return ref data.trousers;
            case PlayerEquipSlotType.Boots: return ref data.boots;
            case PlayerEquipSlotType.Gloves: return ref data.gloves;
            case PlayerEquipSlotType.Shoulders: return ref data.shoulders;
            case PlayerEquipSlotType.Shield: return ref data.shield;
            case PlayerEquipSlotType.Quiver: return ref data.quiver;
            case PlayerEquipSlotType.Necklace: return ref data.necklace;
            default: return ref data.ring;
        }
    }
}
