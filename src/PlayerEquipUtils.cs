/*
 * Puts items into a player class's slots and keeps the class's stats and models in step with them.
 * EquipItem always empties the slot through UnquipItem first, so the old item's stats are taken
 * away and its models destroyed before the new item's are added. ApplyStats runs with a sign of 1
 * on equip and -1 on unequip, so the two calls cancel each other out. Weapon models are collected
 * in the class's weaponModels list, while the shield's model is tracked on its own. EquipUsable
 * only fills a reference and leaves the stats alone.
 */
using Beldavik.Customization;
using UnityEngine;

/// <summary>
/// Puts items into a player class's slots: an equipable item adds its stats to the class's in
/// place of the previous item's, and a weapon or shield brings its model (a prefab under
/// Resources at its weaponModelPath) into the hand sockets of the class's avatar; a usable item
/// goes into a quick slot or the mount slot.
/// </summary>
public static class PlayerEquipUtils
{
    public static void EquipItem(PlayerClass playerClass, PlayerEquipSlotType slot, EquipableItem item)
    {
        // Emptying the slot first keeps a second equip into the same slot from adding the stats
        // twice.
        UnquipItem(playerClass, slot);
        playerClass.SetEquippedItem(slot, item);
        ApplyStats((CharacterStats)playerClass.Stats, item, 1);

        if (slot == PlayerEquipSlotType.Weapon)
        {
            // The primary model is added to weaponModels before the secondary one.
            // PlayerController.GetSwords reads index 0 with bit 1 and index 1 with bit 2.
            AddModel(playerClass, item, item.primaryHandSocket, playerClass.weaponModels);
            if (item.dualWield)
            {
                AddModel(playerClass, item, item.secondaryHandSocket, playerClass.weaponModels);
            }
        }
        else if (slot == PlayerEquipSlotType.Shield)
        {
            // A null list means the shield's model is kept only in shieldModel.
            playerClass.shieldModel = AddModel(playerClass, item, item.primaryHandSocket, null);
        }
    }

    /// <summary>
    /// Empties the slot: the item's stats and models leave the class.
    /// </summary>
    public static void UnquipItem(PlayerClass playerClass, PlayerEquipSlotType slot)
    {
        EquipableItem item = playerClass.GetEquippedItem(slot);
        // On an empty slot this returns early, so no stats are taken away.
        if (item == null)
        {
            return;
        }

        playerClass.SetEquippedItem(slot, null);
        ApplyStats((CharacterStats)playerClass.Stats, item, -1);
        // health and energy stay within the new maximum
        playerClass.Health = playerClass.Health;
        playerClass.Energy = playerClass.Energy;

        if (slot == PlayerEquipSlotType.Weapon)
        {
            // For a dual-wield weapon this destroys both hands' models before the list is cleared.
            foreach (GameObject model in playerClass.weaponModels)
            {
                Object.Destroy(model);
            }
            playerClass.weaponModels.Clear();
        }
        else if (slot == PlayerEquipSlotType.Shield && playerClass.shieldModel != null)
        {
            Object.Destroy(playerClass.shieldModel);
            playerClass.shieldModel = null;
        }
    }

    /// <summary>
    /// Only the quick slots and the mount slot take usable items.
    /// </summary>
    public static bool EquipUsable(PlayerClass playerClass, UsableItem item, PlayerEquipSlotType slot)
    {
        // Any other slot returns false and leaves the class unchanged.
        switch (slot)
        {
            case PlayerEquipSlotType.PrimaryUsable:
                playerClass.primaryUsable = item;
                return true;
            case PlayerEquipSlotType.SecondaryUsable:
                playerClass.secondaryUsable = item;
                return true;
            case PlayerEquipSlotType.Mount:
                playerClass.mount = item;
                // The mount slot also caches the horse's prefab path.
                HorseManager.CacheEquippedHorse(item.mountPrefabPath);
                return true;
        }
        return false;
    }

    private static GameObject AddModel(PlayerClass playerClass, EquipableItem item, WeaponSocket socket, System.Collections.Generic.List<GameObject> models)
    {
        // This returns null when the path is empty, the prefab is not found under Resources, or
        // the class has no avatar model. The item stays equipped with its stats applied, but it
        // gets no model.
        GameObject prefab = string.IsNullOrEmpty(item.weaponModelPath) ? null : Resources.Load<GameObject>(item.weaponModelPath);
        if (prefab == null || playerClass.model == null)
        {
            return null;
        }

        Transform parent = playerClass.model.transform;
        AvatarPrefabSettings settings = playerClass.model.GetComponentInChildren<AvatarPrefabSettings>();
        if (settings != null)
        {
            // The loop does not stop at the first match, so the last socket with a matching name
            // wins. If no socket matches, the model goes under the avatar's root.
            foreach (Transform weaponSocket in settings.weaponSockets)
            {
                if (weaponSocket.name == socket.name)
                {
                    parent = weaponSocket;
                }
            }
        }

        GameObject model = Object.Instantiate(prefab);
        model.transform.SetParent(parent, false);
        // Because SetParent keeps local values, these offsets are relative to the chosen socket.
        model.transform.localPosition = socket.positionOffset;
        model.transform.localEulerAngles = socket.rotationOffset;

        // the weapon's hits are the player's
        IAttackStatus attackStatus = model.GetComponent<IAttackStatus>();
        // The owner is looked up from the avatar model on the object itself and upward through its
        // parents.
        Character owner = playerClass.model.GetComponentInParent<Character>();
        if (attackStatus != null && owner != null)
        {
            attackStatus.SetAttacker(owner);
        }

        if (models != null)
        {
            models.Add(model);
        }
        return model;
    }

    private static void ApplyStats(CharacterStats stats, EquipableItem item, int sign)
    {
        // A null item changes no stats.
        if (item == null)
        {
            return;
        }

        // Both ends of a range shift. For example, a PhysicalDamage of 10–20 with an item's 3–5
        // becomes 13–25. Unequipping with a sign of -1 brings it back to 10–20.
        stats.PhysicalDamage = new IntRange(stats.PhysicalDamage.min + sign * item.physicalDamage.min, stats.PhysicalDamage.max + sign * item.physicalDamage.max);
        stats.MagicalDamage = new IntRange(stats.MagicalDamage.min + sign * item.magicalDamage.min, stats.MagicalDamage.max + sign * item.magicalDamage.max);
        stats.FireDamage += sign * item.fireDamage;
        stats.IceDamage += sign * item.iceDamage;
        stats.EarthDamage += sign * item.earthDamage;
        stats.LightningDamage += sign * item.lightningDamage;
        stats.AttackPower += sign * item.attackPower;
        stats.AttackSpeed += sign * item.attackSpeed;
        stats.SpellPower += sign * item.spellPower;
        stats.Armor += sign * item.armor;
        stats.MagicResistance += sign * item.magicResistance;
        stats.HealthRegenRate += sign * item.healthRegeneration;
        stats.EnergyRegenRate += sign * item.energyRegeneration;
        stats.LifeOnHit += sign * item.lifeOnHit;
        stats.MaxHealth += sign * item.healthBonus;
        stats.MaxEnergy += sign * item.energyBonus;
        stats.CriticalDamage += sign * item.criticalDamage;
        stats.CriticalChance += sign * item.criticalChance;
        stats.StaggerChance += sign * item.staggerChance;
        stats.BlockReduction += sign * item.blockReduction;
        stats.FireResistance += sign * item.fireResistance;
        stats.IceResistance += sign * item.iceResistance;
        stats.EarthResistance += sign * item.earthResistance;
        stats.LightningResistance += sign * item.lightningResistance;
        stats.StunResistance += sign * item.stunResistance;
        stats.StaggerResistance += sign * item.staggerResistance;
        stats.PoisonResistance += sign * item.poisonResistance;
    }
}
