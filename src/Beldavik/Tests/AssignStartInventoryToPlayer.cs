/*
 * Sets up the player's starting inventory, mount and per-class equipment from inspector lists,
 * then builds an avatar for each of the three classes. FillInventory is public and is not called
 * from within this class. It reads the Inventory and PlayerClassManager from PlayerController's
 * GameObject. The mount is equipped first, then items are added, then each class's equipment is
 * equipped, and the avatars are generated only after all equipping is done.
 */
using UnityEngine;

namespace Beldavik.Tests
{
    public class AssignStartInventoryToPlayer : MonoBehaviour
    {
        /// <summary>
        /// One starting piece of equipment for a class: the slot it goes into and the equipable
        /// item ID.
        /// </summary>
        [System.Serializable]
        public class EquipableItem
        {
            public PlayerEquipSlotType equipSlot;

			[ItemID(ItemType.Equipable)]
            public int id;
        }

        /// <summary>
        /// One usable starting item and the stack size passed along with it to AddUsableItem.
        /// </summary>
        [System.Serializable]
        public class UsableItem
        {
            [ItemID(ItemType.Usable)]
            public int id;
            public int stackSize;
        } 

        // Mount
        public int mountID;

        // Start Items
		[ItemID(ItemType.Equipable)]
        public int[] equipableItems;
        public UsableItem[] usableItems;

        // Start Equipment
        public EquipableItem[] warriorEquipment;
        public EquipableItem[] rangerEquipment;
        public EquipableItem[] mageEquipment;

        public void FillInventory()
        {
            Debug.Log("Filling inventory on start");
            Inventory playerInventory = PlayerController.GetGameObject().GetComponent<Inventory>();
            PlayerClassManager playerClassManager = PlayerController.GetGameObject().GetComponent<PlayerClassManager>();

            // A mount equal to Inventory.EMPTY_ID is skipped; otherwise it goes into the Warrior
            // class's Mount slot.
            if (mountID != Inventory.EMPTY_ID)
            {
                playerInventory.EquipUsableItem(
                    PlayerClassType.Warrior,
                    PlayerEquipSlotType.Mount,
                    mountID);
            }

            foreach (UsableItem item in usableItems)
            {
                // A positive return from AddUsableItem stops the loop, so later usable entries are
                // not added.
                if (playerInventory.AddUsableItem(
                    item.id,
                    item.stackSize) > 0)
                {
                    break;
                }
            }

            foreach (int item in equipableItems)
            {
                // A false return stops the loop, so the remaining equipable entries are skipped.
                if (!playerInventory.AddEquipableItem(item))
                {
                    break;
                }
            }

            foreach (EquipableItem item in warriorEquipment)
            {
                playerInventory.EquipItem(
                    PlayerClassType.Warrior,
                    item.equipSlot,
                    item.id);
            }

            foreach (EquipableItem item in rangerEquipment)
            {
                playerInventory.EquipItem(
                    PlayerClassType.Ranger,
                    item.equipSlot,
                    item.id);
            }

            foreach (EquipableItem item in mageEquipment)
            {
                playerInventory.EquipItem(
                    PlayerClassType.Mage,
                    item.equipSlot,
                    item.id);
            }
			
			// These calls run after all three equipment loops, so each class's avatar is generated
			// from its finished setup.
			PlayerAvatarUtils.GenerateAvatar(playerClassManager.GetPlayerClass(PlayerClassType.Warrior));
			PlayerAvatarUtils.GenerateAvatar(playerClassManager.GetPlayerClass(PlayerClassType.Ranger));
			PlayerAvatarUtils.GenerateAvatar(playerClassManager.GetPlayerClass(PlayerClassType.Mage));
        }
    }
}
