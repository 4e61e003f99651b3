using System.Collections.Generic;
using Beldavik.Customization;
using Beldavik.Saving;
using UnityEngine;

/// <summary>
/// Builds a player class's avatar: the gender and customization that the session holds for the
/// class, and the avatar slot, for that gender, of each piece of equipment the class wears.
/// </summary>
public static class PlayerAvatarUtils
{
    public static void GenerateAvatar(PlayerClass playerClass)
    {
        CustomizationSaveData customization = SaveSystem.Session != null ? SaveSystem.Session.GetCustomization(playerClass.Type) : null;
        PlayerGender gender = customization != null ? customization.gender : PlayerGender.Male;

        List<AvatarSlot> slots = new List<AvatarSlot>();
        for (PlayerEquipSlotType slotType = 0; slotType < PlayerEquipSlotType.PrimaryUsable; slotType++)
        {
            EquipableItem item = playerClass.GetEquippedItem(slotType);
            if (item != null)
            {
                string path = gender == PlayerGender.Male ? item.maleAvatarSlotPath : item.femaleAvatarSlotPath;
                AvatarSlot slot = string.IsNullOrEmpty(path) ? null : Resources.Load<AvatarSlot>(path);
                if (slot != null)
                {
                    slots.Add(slot);
                }
            }
        }

        playerClass.model.GetComponent<RuntimeAvatarGenerator>().GenerateAvatar(gender, customization, slots);
    }
}
