using Beldavik.Saving;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hero's inventory: pages of usable and equipable slots, gold, and what each class has
/// equipped.
/// </summary>
public class Inventory : MonoBehaviour {
	public const int EMPTY_ID = -1;
    [MinValue(1)]
    [SerializeField]
    private int m_startPageCount;
    [MinValue(1)]
    [SerializeField]
    private int m_maxSlotsPerPage;
    [SerializeField]
    private GameObject m_lootBagPrefab;

    private PlayerClassManager m_classManager;
    private PlayerBreathController m_breathController;

    private ILeveledCharacter m_playerCharacter;

    /// <summary>
    /// Each page is an array of exactly m_maxSlotsPerPage slots; range checks rely on that length.
    /// </summary>
    private List<ItemStack[]> m_usableItemPages;
    private List<ItemStack[]> m_equipableItemPages;
    /// <summary>
    /// Scratch list of page and slot pairs, reused by the bulk add methods to raise events after
    /// all slots are filled.
    /// </summary>
    private List<int> m_changedSlots;


    private int m_gold;
    private bool m_doubleGold;

    public event SlotChangedDelegate SlotChanged;
    public event EquippedUsableChangedDelegate EquippedUsableChanged;
    public event Action<int> GoldValueChanged;
    public event Action<PlayerEquipSlotType> ConflictingItemUnequipped;

    public List<ItemStack[]> UsableItemPages {
        get { return m_usableItemPages; }
    }
    public List<ItemStack[]> EquipableItemPages {
        get { return m_equipableItemPages; }
    }
    public int MaxSlotsPerPage {
        get { return m_maxSlotsPerPage; }
    }

    public bool DoubleGold {
        get { return m_doubleGold; }
        set { m_doubleGold = value; }
    }
    public int Gold {
        get { return m_gold; }
    }

    void Awake() {
        m_breathController = GetComponent<PlayerBreathController>();
        m_classManager = GetComponent<PlayerClassManager>();
        m_playerCharacter = GetComponent<ILeveledCharacter>();

        m_usableItemPages = new List<ItemStack[]>();
        m_equipableItemPages = new List<ItemStack[]>();
        m_changedSlots = new List<int>();

        m_doubleGold = false;
        for (int i = 0; i < m_startPageCount; i++) {
            m_usableItemPages.Add(new ItemStack[m_maxSlotsPerPage]);
            m_equipableItemPages.Add(new ItemStack[m_maxSlotsPerPage]);
            for (int j = 0; j < m_maxSlotsPerPage; j++) {
                // ItemStack is a struct, so slots are filled in place in the array; an id of -1
                // with stack 0 marks an empty slot.
                m_usableItemPages[i][j].itemType = ItemType.Usable;
                m_usableItemPages[i][j].id = EMPTY_ID;
                m_usableItemPages[i][j].stackSize = 0;

                m_equipableItemPages[i][j].itemType = ItemType.Equipable;
                m_equipableItemPages[i][j].id = EMPTY_ID;
                m_equipableItemPages[i][j].stackSize = 0;
            }
        }

        EquipFists(PlayerClassType.Warrior);
        EquipFists(PlayerClassType.Ranger);
        EquipFists(PlayerClassType.Mage);

        EquipHealthAndEnergyPotions(PlayerClassType.Warrior);
        EquipHealthAndEnergyPotions(PlayerClassType.Ranger);
        EquipHealthAndEnergyPotions(PlayerClassType.Mage);
    }

    /// <summary>
    /// Negative amounts count as zero; the doubling applies after clamping and only when the
    /// double-gold flag is set, e.g. 15 becomes 30.
    /// </summary>
    public void AddGold(int amount) {
        amount = Mathf.Max(amount, 0);
        if (amount > 0) {
            amount = m_doubleGold ? amount * 2 : amount;
            m_gold += amount;
            if (GoldValueChanged != null) {
                GoldValueChanged(m_gold);
            }
        }
    }

    /// <summary>
    /// No floor is kept here, so removing more than is held leaves a negative balance.
    /// </summary>
    public void RemoveGold(int amount) {
        amount = Mathf.Max(amount, 0);
        if (amount > 0) {
            m_gold -= amount;
            if (GoldValueChanged != null) {
                GoldValueChanged(m_gold);
            }
        }
    }

    /// <summary>
    /// An out-of-range page or slot reads as empty, so callers cannot tell it from a real empty
    /// slot.
    /// </summary>
    public bool IsSlotEmpty(ItemType itemType, int pageIndex, int slotIndex) {
        int count = itemType == ItemType.Usable ? m_usableItemPages.Count : m_equipableItemPages.Count;
        if (slotIndex < 0 || slotIndex >= m_maxSlotsPerPage || pageIndex < 0 || pageIndex >= count) {
            return true;
        }

        // We could only test for equipable type but we're doing this just in case
        if (itemType == ItemType.Usable) {
            return m_usableItemPages[pageIndex][slotIndex].id == EMPTY_ID;
        }
        return m_equipableItemPages[pageIndex][slotIndex].id == EMPTY_ID;
    }

    /// <summary>
    /// Returns -1 for out-of-range indices, the same value as EMPTY_ID.
    /// </summary>
    public int GetSlotID(ItemType itemType, int pageIndex, int slotIndex) {
        int count = itemType == ItemType.Usable ? m_usableItemPages.Count : m_equipableItemPages.Count;
        if (slotIndex < 0 || slotIndex >= m_maxSlotsPerPage || pageIndex < 0 || pageIndex >= count) {
            return -1;
        }

        // We could only test for equipable type but we're doing this just in case
        if (itemType == ItemType.Usable) {
            return m_usableItemPages[pageIndex][slotIndex].id;
        }
        return m_equipableItemPages[pageIndex][slotIndex].id;
    }

    /// <summary>
    /// Returns -1 for out-of-range indices, while a real empty slot reports 0.
    /// </summary>
    public int GetSlotStackSize(ItemType itemType, int pageIndex, int slotIndex) {
        int count = itemType == ItemType.Usable ? m_usableItemPages.Count : m_equipableItemPages.Count;
        if (slotIndex < 0 || slotIndex >= m_maxSlotsPerPage || pageIndex < 0 || pageIndex >= count) {
            return -1;
        }

        // We could only test for equipable type but we're doing this just in case
        if (itemType == ItemType.Usable) {
            return m_usableItemPages[pageIndex][slotIndex].stackSize;
        }
        return m_equipableItemPages[pageIndex][slotIndex].stackSize;
    }

    public int GetPageCount(ItemType itemType) {
        if (itemType == ItemType.Usable) {
            return m_usableItemPages.Count;
        }
        return m_equipableItemPages.Count;
    }

    /// <summary>
    /// Answers for the whole quantity only; a false result still allows a partial add.
    /// </summary>
    public bool HasEnoughSpaceForItems(ItemType itemType, int id, int quantity) {
        if (itemType == ItemType.Usable) {
            return HasEnoughSpaceForUsableItems(id, quantity);
        }
        return HasEnoughSpaceForEquipableItems(id, quantity);
    }
    /// <summary>
    /// Walks slots in the same order AddUsableItem fills them, counting room in empty slots and in
    /// partial stacks of this id.
    /// </summary>
    private bool HasEnoughSpaceForUsableItems(int id, int quantity) {
        UsableItem item = ItemDatabase.GetUsable(id);
        int leftOverQuantity = quantity;
        for (int i = 0; i < m_usableItemPages.Count && leftOverQuantity > 0; i++) {
            for (int j = 0; j < m_usableItemPages[i].Length && leftOverQuantity > 0; j++) {
                // If slot is empty then there is enough space
                if (m_usableItemPages[i][j].id == EMPTY_ID) {
                    // An empty slot can hold up to a full stack; the leftover is clamped so it
                    // never goes below zero.
                    leftOverQuantity = Mathf.Max(leftOverQuantity - item.maxStackSize, 0);
                }
                // If the slot contains our item then if there is enough space 
                // we can add it there, otherwise remove the room left in the slot
                else if (m_usableItemPages[i][j].id == id) {
                    leftOverQuantity = Mathf.Max(leftOverQuantity - (item.maxStackSize - m_usableItemPages[i][j].stackSize), 0);
                }
            }
        }
        // If left over quantity is 0, then there is enough room
        return leftOverQuantity == 0;
    }
    /// <summary>
    /// Each equipable needs its own empty slot, so every empty slot covers one unit.
    /// </summary>
    private bool HasEnoughSpaceForEquipableItems(int id, int quantity) {
        int leftOverQuantities = quantity;
        // We only need to find the first empty slot until we have enough slots for all of our items
        for (int i = 0; i < m_equipableItemPages.Count && leftOverQuantities > 0; i++) {
            for (int j = 0; j < m_equipableItemPages[i].Length && leftOverQuantities > 0; j++) {
                // If slot is empty then there is enough space
                if (m_equipableItemPages[i][j].id == EMPTY_ID) {
                    leftOverQuantities--;
                }
            }
        }
        // If left over quantities is 0, then there is enough room
        return leftOverQuantities == 0;
    }

    /// <summary>
    /// An empty id or a quantity below one always reports false.
    /// </summary>
    public bool HasItems(ItemType itemType, int id, int quantity) {
        // Has to have a valid id and quantity
        if (id == EMPTY_ID || quantity < 1) {
            return false;
        }

        int numberOfItems = 0;
        // In case of usable items, the amount is the sum of the stackSizes of all slots with that id
        if (itemType == ItemType.Usable) {
            for (int i = 0; i < m_usableItemPages.Count; i++) {
                for (int j = 0; j < m_usableItemPages[i].Length; j++) {
                    if (m_usableItemPages[i][j].id == id) {
                        numberOfItems += m_usableItemPages[i][j].stackSize;
                    }
                }
            }
        }
        // In case of equipable items, the amount is the count of slots that contain that id
        else {
            for (int i = 0; i < m_equipableItemPages.Count; i++) {
                for (int j = 0; j < m_equipableItemPages[i].Length; j++) {
                    if (m_equipableItemPages[i][j].id == id) {
                        ++numberOfItems;
                    }
                }
            }
        }
        return numberOfItems >= quantity;
    }

    public int GetNumberOfItems(ItemType itemType, int id) {
        int numberOfItems = 0;
        // In case of usable items, the amount is the sum of the stackSizes of all slots with that id
        if (itemType == ItemType.Usable) {
            for (int i = 0; i < m_usableItemPages.Count; i++) {
                for (int j = 0; j < m_usableItemPages[i].Length; j++) {
                    if (m_usableItemPages[i][j].id == id) {
                        numberOfItems += m_usableItemPages[i][j].stackSize;
                    }
                }
            }
        }
        // In case of equipable items, the amount is the count of slots that contain that id
        else {
            for (int i = 0; i < m_equipableItemPages.Count; i++) {
                for (int j = 0; j < m_equipableItemPages[i].Length; j++) {
                    if (m_equipableItemPages[i][j].id == id) {
                        ++numberOfItems;
                    }
                }
            }
        }
        return numberOfItems;
    }

    /// <summary>
    /// Fills any empty slot or any non-full stack of this id in page then slot order, and returns
    /// how many could not be placed.
    /// </summary>
    public int AddUsableItem(int id, int quantity) {
        UsableItem item = ItemDatabase.GetUsable(id);
        if (item == null) {
            // An unknown id places nothing and reports the whole quantity back as left over.
            return quantity;
        }
        // If it's a gold item then only add to the gold
        if (item.type == UsableType.Gold) {
            AddGold(quantity);
            return 0;
        }
        else if (item.type == UsableType.WorldMapKey) {
            // Unlocking a world map key writes to cloud storage and saves at once, independent of
            // the inventory save.
            SaveSystem.CloudStorage.SetBool(item.worldMapKeyID, true);
            SaveSystem.CloudStorage.Save();
            return 0;
        }
        // Can only have one of quest items
        else if (item.type == UsableType.QuestItem) quantity = 1;

        int leftOverQuantity = quantity;
        // Holds the quantity before the current slot took its share, so the amount placed is this
        // value minus the new leftover.
        int leftOverQuantityUntilNextIteration = quantity;
        
        // For usable items we should fill incomplete slots first in case there are not empty slots
        int pageIndex = 0;
        int slotIndex = 0;

        bool slotEmpty = false;
        bool slotContainsOurItem = false;
        bool slotIsFull = false;
        m_changedSlots.Clear();
        // Stack items in different pages and slots
        for (; leftOverQuantity > 0 && pageIndex < m_usableItemPages.Count; pageIndex++) {
            // slotIndex is declared outside the loop and reset after each page, so every page is
            // scanned from its first slot.
            for (; leftOverQuantity > 0 && slotIndex < m_maxSlotsPerPage; slotIndex++) {
                slotEmpty = m_usableItemPages[pageIndex][slotIndex].id == EMPTY_ID;
                slotContainsOurItem = m_usableItemPages[pageIndex][slotIndex].itemType == ItemType.Usable && m_usableItemPages[pageIndex][slotIndex].id == id;
                slotIsFull = m_usableItemPages[pageIndex][slotIndex].stackSize >= item.maxStackSize;
                // Will fill any incomplete slot with the item
                if (slotEmpty || (slotContainsOurItem && !slotIsFull)) {
                    // Page and slot are stored as consecutive pairs; readers step by two and read
                    // index i and i + 1.
                    m_changedSlots.Add(pageIndex);
                    m_changedSlots.Add(slotIndex);

                    leftOverQuantityUntilNextIteration = leftOverQuantity;
                    // Room left in this slot is maxStackSize minus its stack; e.g. max 10, stack
                    // 7, 5 to add leaves 2 over and the slot takes 3.
                    leftOverQuantity = Mathf.Max(leftOverQuantityUntilNextIteration - (item.maxStackSize - m_usableItemPages[pageIndex][slotIndex].stackSize), 0);
                    m_usableItemPages[pageIndex][slotIndex].id = id;
                    // The stack size the previous stack size + the difference of left over quantity from quantity in this round of iterations
                    m_usableItemPages[pageIndex][slotIndex].stackSize += leftOverQuantityUntilNextIteration - leftOverQuantity;
                }
            }
            slotIndex = 0;
        }

        // The slot changed event must be raised when all items have been stacked,
        // because an event could destroy the item and thus clear the slot
        for (int i = 0; i < m_changedSlots.Count; i += 2) {
            RaiseSlotChangedEvent(ItemType.Usable, id, m_changedSlots[i], m_changedSlots[i + 1]);
        }

        // The quest field is only set when the whole quantity was placed; a partial add leaves it
        // unset.
        if (item.type == UsableType.QuestItem && leftOverQuantity == 0) {
            DialogueLua.SetActorField(item.actorName, item.actorField, true);
        }

        // Quantity that wasn't added due to lack of usable slots
        return leftOverQuantity;
    }
    /// <summary>
    /// Places into one given slot only; if that slot holds another item or is full, nothing changes
    /// and the full quantity is returned.
    /// </summary>
    public int AddUsableItem(int id, int quantity, int pageIndex, int slotIndex) {
        UsableItem item = ItemDatabase.GetUsable(id);
        if (item == null) {
            return quantity;
        }
        // If it's a gold item then only add to the gold
        if (item != null && item.type == UsableType.Gold) {
            AddGold(quantity);
            return 0;
        }
        else if (item.type == UsableType.WorldMapKey) {
            SaveSystem.CloudStorage.SetBool(item.worldMapKeyID, true);
            SaveSystem.CloudStorage.Save();
            return 0;
        }
        else if (slotIndex < 0 || slotIndex >= m_maxSlotsPerPage || pageIndex < 0 || pageIndex >= m_usableItemPages.Count) {
            return quantity;
        }
        // Can only have one of quest items
        else if (item.type == UsableType.QuestItem) quantity = 1;

        int leftOverQuantity = quantity;
        bool slotEmpty = m_usableItemPages[pageIndex][slotIndex].id == EMPTY_ID;
        bool slotContainsOurItem = m_usableItemPages[pageIndex][slotIndex].itemType == ItemType.Usable && m_usableItemPages[pageIndex][slotIndex].id == id;
        bool slotIsFull = m_usableItemPages[pageIndex][slotIndex].stackSize >= item.maxStackSize;
        // Will fill any incomplete slot with the item
        if (slotEmpty || (slotContainsOurItem && !slotIsFull)) {
            // Same room calculation as the scanning overload; e.g. max 5, stack 2, quantity 4
            // places 3 and returns 1.
            leftOverQuantity = Mathf.Max(quantity - (item.maxStackSize - m_usableItemPages[pageIndex][slotIndex].stackSize), 0);
            m_usableItemPages[pageIndex][slotIndex].id = id;
            m_usableItemPages[pageIndex][slotIndex].stackSize += quantity - leftOverQuantity;
        }

        // No point raising the slot changed event if nothing changed with this add call
        if (leftOverQuantity < quantity) {
            RaiseSlotChangedEvent(ItemType.Usable, id, pageIndex, slotIndex);
        }

        if (item.type == UsableType.QuestItem && leftOverQuantity == 0) {
            DialogueLua.SetActorField(item.actorName, item.actorField, true);
        }

        // Quantity that wasn't added due to lack of usable slots
        return leftOverQuantity;
    }

    /// <summary>
    /// Equipables never stack: each unit takes one empty slot with stack size 1, and the return is
    /// the count that found no slot.
    /// </summary>
    public int AddEquipableItem(int id, int quantity) {
        EquipableItem item = ItemDatabase.GetEquipable(id);
        if (item == null) {
            return quantity;
        }
        int leftOverQuantity = quantity;

        int pageIndex = 0;
        int slotIndex = 0;

        bool slotEmpty = false;
        m_changedSlots.Clear();
        // Stack items in different pages and slots
        for (; leftOverQuantity > 0 && pageIndex < m_equipableItemPages.Count; pageIndex++) {
            for (; leftOverQuantity > 0 && slotIndex < m_maxSlotsPerPage; slotIndex++) {
                slotEmpty = m_equipableItemPages[pageIndex][slotIndex].id == EMPTY_ID;
                if (slotEmpty) {
                    m_changedSlots.Add(pageIndex);
                    m_changedSlots.Add(slotIndex);
                    leftOverQuantity--;
                    m_equipableItemPages[pageIndex][slotIndex].id = id;
                    m_equipableItemPages[pageIndex][slotIndex].stackSize = 1;
                }
            }
            slotIndex = 0;
        }

        // The slot changed event must be raised when all items have been stacked,
        // because an event could destroy the item and thus clear the slot
        for (int i = 0; i < m_changedSlots.Count; i += 2) {
            RaiseSlotChangedEvent(ItemType.Equipable, id, m_changedSlots[i], m_changedSlots[i + 1]);
        }

        // Quantity that wasn't added due to lack of equipable slots
        return leftOverQuantity;
    }
    /// <summary>
    /// Returns false when every equipable slot is full, or when the target slot rejects the item.
    /// </summary>
    public bool AddEquipableItem(int id) {
        int pageIndex = -1;
        int slotIndex = -1;
        FindFirstEmptyEquipableItemSlot(out pageIndex, out slotIndex);
        if (pageIndex >= 0 && slotIndex >= 0) {
            return AddEquipableItem(id, pageIndex, slotIndex);
        }
        return false;
    }
    private void FindFirstEmptyEquipableItemSlot(out int pageIndex, out int slotIndex) {
        pageIndex = slotIndex = -1;
        for (int i = 0; i < m_equipableItemPages.Count; i++) {
            for (int j = 0; j < m_maxSlotsPerPage; j++) {
                if (m_equipableItemPages[i][j].id == EMPTY_ID) {
                    pageIndex = i;
                    slotIndex = j;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Fists are refused so the bare-hand weapon never enters the inventory; an occupied slot is
    /// refused rather than overwritten.
    /// </summary>
    public bool AddEquipableItem(int id, int pageIndex, int slotIndex) {
        if (slotIndex < 0 || slotIndex >= m_maxSlotsPerPage || pageIndex < 0 || pageIndex >= m_equipableItemPages.Count) {
            return false;
        }

        EquipableItem item = ItemDatabase.GetEquipable(id);
        // Can't have more than one fists equipped by class, so ignore fists when adding to inventory,
        // Also, we can only add equipable item to a slot that is empty, if we mean to replace the slot item, we need to swap slots instead
        if (item != null && item.type != EquipableType.Fists && m_equipableItemPages[pageIndex][slotIndex].id == EMPTY_ID) {
            m_equipableItemPages[pageIndex][slotIndex].id = id;
            m_equipableItemPages[pageIndex][slotIndex].stackSize = 1;
            RaiseSlotChangedEvent(ItemType.Equipable, id, pageIndex, slotIndex);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks run in order: slot range, item exists and can be used, class, level, cooldown; only
    /// then is the effect applied and one unit consumed.
    /// </summary>
    public bool UseItem(PlayerClassType classType, int pageIndex, int slotIndex) {
        if (slotIndex < 0 || slotIndex >= m_maxSlotsPerPage || pageIndex < 0 || pageIndex >= m_usableItemPages.Count) {
            return false;
        }

        PlayerClass playerClass = m_classManager.GetPlayerClass(classType);
        UsableItem item = ItemDatabase.GetUsable(m_usableItemPages[pageIndex][slotIndex].id);
        // Item needed by class and the slot wasn't empty
        if (item == null || !item.CanBeUsed) {
            return false;
        }
        if (item.restrictByClass && item.requiredClass != playerClass.Type) {
            return false;
        }
        // If item has a level requirement, we must fulfill it
        if (item.CanRequireLevel && m_playerCharacter.Level < item.requiredLevel) {
            return false;
        }
        // If the item has a cooldown, we must fulfill it as well
        if (item.HasCooldown && TimeManager.timePlayed < item.LastUseTime + item.cooldown) {
            return false;
        }

        switch (item.type) {
            case UsableType.HealthPotion:
                playerClass.Health += item.health;
                playerClass.Energy += item.energy;
                break;
            case UsableType.DoubleXP:
                DoubleXPBuff xpBuff = playerClass.GetBuff<DoubleXPBuff>();
                // If it's already activated, just reset the timer
                if (xpBuff != null) {
                    xpBuff.Reset();
                }
                else {
                    xpBuff = new DoubleXPBuff(item);
                    playerClass.AddBuff(xpBuff);
                }
                break;
            case UsableType.DoubleGold:
                DoubleGoldBuff goldBuff = playerClass.GetBuff<DoubleGoldBuff>();
                // If it's already activated, just reset the timer
                if (goldBuff != null) {
                    goldBuff.Reset();
                }
                else {
                    goldBuff = new DoubleGoldBuff(item);
                    playerClass.AddBuff(goldBuff);
                }
                break;
            case UsableType.BuffPotion:
                // Power buffs are always added as a new buff, so repeated use stacks them.
                PowerBuff powerBuff = new PowerBuff(item, item.buffDuration);
                powerBuff.AttackPower = item.buffAttackPower;
                powerBuff.SpellPower = item.buffSpellPower;
                powerBuff.Armor = item.buffArmor;
                powerBuff.MagicResistance = item.buffMagicResistance;
                playerClass.AddBuff(powerBuff);
                break;
            case UsableType.AirPotion:
                m_breathController.RestoreAir(item.airRestore);
                break;
        }

        // We need to update the last use time either way
        item.LastUseTime = TimeManager.timePlayed;

        m_usableItemPages[pageIndex][slotIndex].stackSize--;
        // A stack that reaches zero is cleared, so the event below reports EMPTY_ID for a used-up
        // slot.
        if (m_usableItemPages[pageIndex][slotIndex].stackSize <= 0) {
            ClearSlot(ItemType.Usable, pageIndex, slotIndex);
        }

        RaiseSlotChangedEvent(
            ItemType.Usable,
            m_usableItemPages[pageIndex][slotIndex].id,
            pageIndex,
            slotIndex
            );

        return true;
    }

    /// <summary>
    /// Uses the first stack of the equipped id found in page then slot order; with none in the
    /// inventory the indices stay -1 and UseItem returns false.
    /// </summary>
    public bool UseEquippedItem(PlayerClassType classType, PlayerEquipSlotType slotType) {
        PlayerClass playerClass = m_classManager.GetPlayerClass(classType);
        int id;
        switch (slotType) {
            case PlayerEquipSlotType.PrimaryUsable:
                id = playerClass.primaryUsable.id;
                break;
            case PlayerEquipSlotType.SecondaryUsable:
                id = playerClass.secondaryUsable.id;
                break;
            case PlayerEquipSlotType.Mount:
                id = playerClass.mount != null ? playerClass.mount.id : EMPTY_ID;
                break;
            default:
                id = EMPTY_ID;
                break;
        }

        int pageIndex = -1;
        int slotIndex = -1;
        // Slot types other than the two usables and the mount map to EMPTY_ID and always return
        // false.
        if (id >= 0) {
            FindUsableItemSlotByID(id, out pageIndex, out slotIndex);

            return UseItem(classType, pageIndex, slotIndex);
        }

        return false;
    }

    private void FindUsableItemSlotByID(int id, out int pageIndex, out int slotIndex) {
        pageIndex = slotIndex = -1;
        for (int i = 0; i < m_usableItemPages.Count; i++) {
            for (int j = 0; j < m_maxSlotsPerPage; j++) {
                if (m_usableItemPages[i][j].id == id) {
                    pageIndex = i;
                    slotIndex = j;
                    return;
                }
            }
        }
    }

    public bool HasUsableItem(int id) {
        int pageIndex = -1;
        int slotIndex = -1;
        FindUsableItemSlotByID(id, out pageIndex, out slotIndex);
        return pageIndex >= 0 && slotIndex >= 0;
    }

    /// <summary>
    /// The previously equipped item goes back into the very slot the new item came from, so no free
    /// slot is needed.
    /// </summary>
    public bool EquipItem(PlayerClassType classType, PlayerEquipSlotType equipSlot, int pageIndex, int slotIndex) {
        if (slotIndex < 0 || slotIndex >= m_maxSlotsPerPage || pageIndex < 0 || pageIndex >= m_equipableItemPages.Count) {
            return false;
        }

        PlayerClass playerClass = m_classManager.GetPlayerClass(classType);
        EquipableItem item = ItemDatabase.GetEquipable(m_equipableItemPages[pageIndex][slotIndex].id);
        // Item needed by class and the slot wasn't empty
        if (item == null) {
            return false;
        }
        // Item has restriction on its usage by class
        if (item.restrictByClass && item.requiredClass != classType) {
            return false;
        }
        // We can't equip items bigger than our level
        if (item.requiredLevel > m_playerCharacter.Level) {
            return false;
        }

        // Guarantees there's room for equiping 
        EquipableItem equippedItem = playerClass.GetEquippedItem(equipSlot);
        int equippedItemID = equippedItem != null ? equippedItem.id : EMPTY_ID;
        PlayerEquipUtils.EquipItem(playerClass, equipSlot, item);

        // Replace the equipped item slot with the equipped item if it wasn't an empty slot
        ClearSlot(ItemType.Equipable, pageIndex, slotIndex);
        // Fists and an empty equip slot put nothing back, so only an empty-slot event is raised.
        if (equippedItemID != EMPTY_ID && equippedItemID != ItemDatabase.FistsItemID) {
            AddEquipableItem(equippedItemID, pageIndex, slotIndex);
        }
        else {
            RaiseSlotChangedEvent(ItemType.Equipable, EMPTY_ID, pageIndex, slotIndex);
        }
        return true;
    }

    // Uses first empty slot when adding the unequipped item
    public bool EquipItem(PlayerClassType classType, PlayerEquipSlotType equipSlot, int id) {
        PlayerClass playerClass = m_classManager.GetPlayerClass(classType);
        EquipableItem item = ItemDatabase.GetEquipable(id);
        // Item needed by class and the slot wasn't empty
        if (item == null) {
            return false;
        }
        // Item has restriction on its usage by class
        if (item.restrictByClass && item.requiredClass != classType) {
            return false;
        }
        // We can't equip items bigger than our level
        if (item.requiredLevel > m_playerCharacter.Level) {
            return false;
        }

        // Equip and store the old equipped item stats if there was any equipped
        EquipableItem equippedItem = playerClass.GetEquippedItem(equipSlot);
        int equippedItemID = equippedItem != null ? equippedItem.id : EMPTY_ID;
        if (equippedItemID != EMPTY_ID && equippedItemID != ItemDatabase.FistsItemID && !HasEnoughSpaceForEquipableItems(equippedItemID, 1)) {
            return false;
        }
        PlayerEquipUtils.EquipItem(playerClass, equipSlot, item);

        // In case we actually had equipped an item, we must add that item to the inventory
        if (equippedItemID != EMPTY_ID && equippedItemID != ItemDatabase.FistsItemID) {
            AddEquipableItem(equippedItemID);
        }
        return true;
    }

    /// <summary>
    /// Equipping a usable references it; the stack stays in its inventory slot.
    /// </summary>
    public bool EquipUsableItem(PlayerClassType classType, PlayerEquipSlotType equipSlot, int pageIndex, int slotIndex) {
        if (slotIndex < 0 || slotIndex >= m_maxSlotsPerPage || pageIndex < 0 || pageIndex >= m_usableItemPages.Count) {
            return false;
        }

        PlayerClass playerClass = m_classManager.GetPlayerClass(classType);
        UsableItem item = ItemDatabase.GetUsable(m_usableItemPages[pageIndex][slotIndex].id);
        bool equipped = false;
        // Item needed by class and the slot wasn't empty
        if (item == null || !item.CanBeEquipped) {
            return false;
        }
        // Item has restriction on its usage by class
        if (item.restrictByClass && item.requiredClass != playerClass.Type) {
            return false;
        }
        // If item has a level requirement, we must fulfill it
        if (item.CanRequireLevel && m_playerCharacter.Level < item.requiredLevel) {
            return false;
        }

        // The same potion can't get for the two different slots,
        // and can only be equipped in usable slots
        if (item.id != playerClass.primaryUsable.id &&
            item.id != playerClass.secondaryUsable.id &&
            (playerClass.mount == null || item.id != playerClass.mount.id)) {
            if (PlayerEquipUtils.EquipUsable(playerClass, item, equipSlot)) {
                equipped = true;
                RaiseEquippedUsableChangedEvent(item, classType, equipSlot);
            }
        }

        return equipped;
    }
    /// <summary>
    /// Same checks as the slot overload, but the item need not be in the inventory.
    /// </summary>
    public bool EquipUsableItem(PlayerClassType classType, PlayerEquipSlotType equipSlot, int id) {
        PlayerClass playerClass = m_classManager.GetPlayerClass(classType);
        UsableItem item = ItemDatabase.GetUsable(id);
        bool equipped = false;
        // Item needed by class and the slot wasn't empty
        if (item == null || !item.CanBeEquipped) {
            return false;
        }
        // Item has restriction on its usage by class
        if (item.restrictByClass && item.requiredClass != playerClass.Type) {
            return false;
        }
        // If item has a level requirement, we must fulfill it
        if (item.CanRequireLevel && m_playerCharacter.Level < item.requiredLevel) {
            return false;
        }

        // The same potion can't get for the two different slots,
        // and can only be equipped in usable slots
        if (item.id != playerClass.primaryUsable.id &&
            item.id != playerClass.secondaryUsable.id &&
            (playerClass.mount == null || item.id != playerClass.mount.id)) {
            if (PlayerEquipUtils.EquipUsable(playerClass, item, equipSlot)) {
                equipped = true;
                RaiseEquippedUsableChangedEvent(item, classType, equipSlot);
            }
        }

        return equipped;
    }

    // Places the unequipped item in the given slot, which must be empty
    public bool UnequipItem(PlayerClassType classType, PlayerEquipSlotType equipSlotType, int destPageIndex, int destSlotIndex) {
        if (m_equipableItemPages[destPageIndex][destSlotIndex].id != EMPTY_ID) {
            return false;
        }

        PlayerClass playerClass = m_classManager.GetPlayerClass(classType);
        EquipableItem cachedEquipItem = playerClass.GetEquippedItem(equipSlotType);
        if(cachedEquipItem == null) {
            return false;
        }

        AddEquipableItem(cachedEquipItem.id, destPageIndex, destSlotIndex);

        // Is a weapon
        if (cachedEquipItem.IsWeapon) {
            PlayerEquipUtils.UnquipItem(playerClass, equipSlotType);
        }
        else {
            PlayerEquipUtils.UnquipItem(playerClass, equipSlotType);
        }
        return true;
    }
    // Uses first empty slot when adding the unequipped item
    public void UnequipItem(PlayerClass playerClass, PlayerEquipSlotType equipSlotType) {
        EquipableItem cachedEquipItem = playerClass.GetEquippedItem(equipSlotType);
        if (cachedEquipItem == null) {
            return;
        }

        if (!AddEquipableItem(cachedEquipItem.id) && cachedEquipItem.id != ItemDatabase.FistsItemID) {
            return;
        }

        // Is a weapon
        if (cachedEquipItem.IsWeapon) {
            PlayerEquipUtils.UnquipItem(playerClass, equipSlotType);
        }
        else {
            PlayerEquipUtils.UnquipItem(playerClass, equipSlotType);
        }
        return;
    }

    // Privates
    private void EquipFists(PlayerClassType classType) {
        PlayerClass playerClass = m_classManager.GetPlayerClass(classType);
        PlayerEquipUtils.EquipItem(playerClass, PlayerEquipSlotType.Weapon, ItemDatabase.FistsItem);
    }
    private void EquipHealthAndEnergyPotions(PlayerClassType classType) {
        PlayerClass playerClass = m_classManager.GetPlayerClass(classType);
        PlayerEquipUtils.EquipUsable(playerClass, ItemDatabase.HealthPotionItem, PlayerEquipSlotType.PrimaryUsable);
        PlayerEquipUtils.EquipUsable(playerClass, ItemDatabase.EnergyPotionItem, PlayerEquipSlotType.SecondaryUsable);
    }

    // In Use
    public void SwapSlots(ItemType itemType, int pageIndex, int slotA, int slotB) {
        int count = itemType == ItemType.Usable ? m_usableItemPages.Count : m_equipableItemPages.Count;
        if (
            slotA == slotB ||
            slotA < 0 || slotA >= m_maxSlotsPerPage ||
            slotB < 0 || slotB >= m_maxSlotsPerPage ||
            pageIndex < 0 || pageIndex >= count) {
            return;
        }

        int swapValue;
        if (itemType == ItemType.Usable) {
            // Swap id's
            swapValue = m_usableItemPages[pageIndex][slotA].id;
            m_usableItemPages[pageIndex][slotA].id = m_usableItemPages[pageIndex][slotB].id;
            m_usableItemPages[pageIndex][slotB].id = swapValue;

            // Swap stack sizes
            swapValue = m_usableItemPages[pageIndex][slotA].stackSize;
            m_usableItemPages[pageIndex][slotA].stackSize = m_usableItemPages[pageIndex][slotB].stackSize;
            m_usableItemPages[pageIndex][slotB].stackSize = swapValue;

            RaiseSlotChangedEvent(ItemType.Usable, m_usableItemPages[pageIndex][slotA].id, pageIndex, slotA);
            RaiseSlotChangedEvent(ItemType.Usable, m_usableItemPages[pageIndex][slotB].id, pageIndex, slotB);
        }
        else {
            // Swap id's
            swapValue = m_equipableItemPages[pageIndex][slotA].id;
            m_equipableItemPages[pageIndex][slotA].id = m_equipableItemPages[pageIndex][slotB].id;
            m_equipableItemPages[pageIndex][slotB].id = swapValue;

            // Swap stack sizes
            swapValue = m_equipableItemPages[pageIndex][slotA].stackSize;
            m_equipableItemPages[pageIndex][slotA].stackSize = m_equipableItemPages[pageIndex][slotB].stackSize;
            m_equipableItemPages[pageIndex][slotB].stackSize = swapValue;

            RaiseSlotChangedEvent(ItemType.Equipable, m_equipableItemPages[pageIndex][slotA].id, pageIndex, slotA);
            RaiseSlotChangedEvent(ItemType.Equipable, m_equipableItemPages[pageIndex][slotB].id, pageIndex, slotB);
        }
    }

    // In Use
    public void ChangeUsableItemStackSize(int stackSize, int pageIndex, int slotIndex) {
        if (slotIndex < 0 || slotIndex >= m_maxSlotsPerPage || pageIndex < 0 || pageIndex >= m_usableItemPages.Count || stackSize <= 0) {
            return;
        }
        m_usableItemPages[pageIndex][slotIndex].stackSize = stackSize;

        RaiseSlotChangedEvent(ItemType.Usable, m_usableItemPages[pageIndex][slotIndex].id, pageIndex, slotIndex);
    }
    // In use
    public void DestroyInventoryItemInSlot(ItemType itemType, int pageIndex, int slotIndex) {
        int count = itemType == ItemType.Usable ? m_usableItemPages.Count : m_equipableItemPages.Count;
        if (slotIndex < 0 || slotIndex >= m_maxSlotsPerPage || pageIndex < 0 || pageIndex >= count) {
            return;
        }

        if (itemType == ItemType.Usable) {
            UsableItem item = ItemDatabase.GetUsable(m_usableItemPages[pageIndex][slotIndex].id);
            // If it can't be destroyed just break out from the method
            if (item != null && !item.CanBeDestroyed) {
                return;
            }
        }
        ClearSlot(itemType, pageIndex, slotIndex);

        RaiseSlotChangedEvent(itemType, EMPTY_ID, pageIndex, slotIndex);
    }

    /// <summary>
    /// includeQuestItems is not read; quest items go through the same path as other usables.
    /// </summary>
    public void DestroyInventoryItem(ItemType itemType, int itemID, int quantity, bool includeQuestItems = false) {
        if (itemType == ItemType.Usable) {
            DestroyUsableItems(itemID, quantity);
        }
        else {
            DestroyEquipableItems(itemID, quantity);
        }
    }

    /// <summary>
    /// Takes from slots in page then slot order, emptying whole stacks first, e.g. stacks 3 and 5
    /// with quantity 4 leave one stack of 4.
    /// </summary>
    public void DestroyUsableItems(int itemID, int quantity) {
        int leftOverQuantity = quantity;
        for (int i = 0; i < m_usableItemPages.Count && leftOverQuantity > 0; i++) {
            for (int j = 0; j < m_usableItemPages[i].Length && leftOverQuantity > 0; j++) {
                if (m_usableItemPages[i][j].id == itemID) {
                    // If it's bigger than the current stack size, then destroy the whole slot
                    if (m_usableItemPages[i][j].stackSize <= leftOverQuantity) {
                        leftOverQuantity -= m_usableItemPages[i][j].stackSize;
                        DestroyInventoryItemInSlot(ItemType.Usable, i, j);
                    }
                    // If it's less than the stack size then remove only the required amount from stack size
                    else {
                        ChangeUsableItemStackSize(m_usableItemPages[i][j].stackSize - leftOverQuantity, i, j);
                        leftOverQuantity = 0;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Each matching slot counts as one unit.
    /// </summary>
    public void DestroyEquipableItems(int itemID, int quantity) {
        int leftOverQuantity = quantity;
        for (int i = 0; i < m_equipableItemPages.Count && leftOverQuantity > 0; i++) {
            for (int j = 0; j < m_equipableItemPages[i].Length && leftOverQuantity > 0; j++) {
                if (m_equipableItemPages[i][j].id == itemID) {
                    DestroyInventoryItemInSlot(ItemType.Equipable, i, j);
                    // Destroy equipable items in stacks of one
                    leftOverQuantity--;
                }
            }
        }
    }
    /// <summary>
    /// Clears the first slot of this quest id whatever its stack size; non-quest ids return false.
    /// </summary>
    public bool DestroyQuestItem(int itemID) {
        UsableItem item = ItemDatabase.GetUsable(itemID);
        if (item != null && item.type == UsableType.QuestItem) {
            int pageIndex;
            int slotIndex;
            FindUsableItemSlotByID(itemID, out pageIndex, out slotIndex);

            if (slotIndex >= 0 && slotIndex < m_maxSlotsPerPage && pageIndex >= 0 && pageIndex < m_usableItemPages.Count) {
                ClearSlot(ItemType.Usable, pageIndex, slotIndex);
                RaiseSlotChangedEvent(ItemType.Usable, EMPTY_ID, pageIndex, slotIndex);
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Clears slots directly, bypassing the CanBeDestroyed check used by
    /// DestroyInventoryItemInSlot.
    /// </summary>
    public void DestroyQuestItem(int itemID, int quantity) {
        UsableItem item = ItemDatabase.GetUsable(itemID);
        if (item == null || item.type != UsableType.QuestItem) {
            return;
        }
        int leftOverQuantity = quantity;
        for (int i = 0; i < m_usableItemPages.Count && leftOverQuantity > 0; i++) {
            for (int j = 0; j < m_usableItemPages[i].Length && leftOverQuantity > 0; j++) {
                if (m_usableItemPages[i][j].id == itemID) {
                    // If it's bigger than the current stack size, then destroy the whole slot
                    if (m_usableItemPages[i][j].stackSize <= leftOverQuantity) {
                        leftOverQuantity -= m_usableItemPages[i][j].stackSize;
                        ClearSlot(ItemType.Usable, i, j);
                        RaiseSlotChangedEvent(ItemType.Usable, EMPTY_ID, i, j);
                    }
                    // If it's less than the stack size then remove only the required amount from stack size
                    else {
                        ChangeUsableItemStackSize(m_usableItemPages[i][j].stackSize - leftOverQuantity, i, j);
                        leftOverQuantity = 0;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Removes the equipped item without returning it to the inventory.
    /// </summary>
    public void DestroyEquippedItem(PlayerClassType classType, PlayerEquipSlotType equipSlotType) {
        PlayerClass playerClass = m_classManager.GetPlayerClass(classType);
        EquipableItem cachedEquipItem = playerClass.GetEquippedItem(equipSlotType);
        if (cachedEquipItem == null) {
            return;
        }

        if (cachedEquipItem.IsWeapon) {
            PlayerEquipUtils.UnquipItem(playerClass, equipSlotType);
        }
        else {
            PlayerEquipUtils.UnquipItem(playerClass, equipSlotType);
        }
    }

    /// <summary>
    /// Raises no event; callers must raise SlotChanged themselves.
    /// </summary>
    private void ClearSlot(ItemType itemType, int pageIndex, int slotIndex) {
        if (itemType == ItemType.Usable) {
            m_usableItemPages[pageIndex][slotIndex].id = EMPTY_ID;
            m_usableItemPages[pageIndex][slotIndex].stackSize = 0;
        }
        else {
            m_equipableItemPages[pageIndex][slotIndex].id = EMPTY_ID;
            m_equipableItemPages[pageIndex][slotIndex].stackSize = 0;
        }
    }

    public ItemContainer CreateLootBag() {
        return CreateLootBag(transform.position);
    }
    public ItemContainer CreateLootBag(Vector3 position) {
        // Spawned through the save system so the bag is tracked as a runtime object.
        GameObject lootBagObject = SaveSystem.InstantiateRuntimeObject(m_lootBagPrefab, position, m_lootBagPrefab.transform.rotation);
        ItemContainer lootBag = lootBagObject.GetComponent<ItemContainer>();
        BoxCollider lootBagCollider = lootBagObject.GetComponent<BoxCollider>();

        StartCoroutine(IncreaseCollider(lootBagCollider));

        return lootBag;
    }

    [SerializeField]
    private float riseSpeed = 0.01f;
    [SerializeField]
    private float startYPos = -4f;

    /// <summary>
    /// Starts the collider centre at startYPos and raises it by riseSpeed each frame until it
    /// reaches its original height.
    /// </summary>
    IEnumerator IncreaseCollider(BoxCollider collider) {
        
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        float yPos = collider.center.y;

        collider.center = new Vector3(collider.center.x, startYPos, collider.center.z);

        while (collider.center.y < yPos) {
            // x and z are reset to zero each step, so a prefab with an off-axis centre loses that
            // offset after the first frame.
            collider.center = new Vector3(0, collider.center.y + riseSpeed, 0);
            yield return wait;
        }
    }

    /// <summary>
    /// Pages are flattened in page then slot order, so the slot at page p, slot s lands at index p
    /// * maxSlotsPerPage + s.
    /// </summary>
    public InventorySaveData Save() {
        InventorySaveData data = new InventorySaveData();
        data.gold = m_gold;
        data.usableItemPageCount = m_usableItemPages.Count;
        data.usableItems = new ItemStack[m_usableItemPages.Count * m_maxSlotsPerPage];
        int i = 0, j = 0;
        for (; i < m_usableItemPages.Count; i++) {
            for (int k = 0; k < m_usableItemPages[i].Length; k++) {
                data.usableItems[j++] = m_usableItemPages[i][k];
            }
        }

        data.equipableItemPageCount = m_equipableItemPages.Count;
        data.equipableItems = new ItemStack[m_equipableItemPages.Count * m_maxSlotsPerPage];
        int x = 0, y = 0;
        for (; x < m_equipableItemPages.Count; x++) {
            for (int z = 0; z < m_equipableItemPages[x].Length; z++) {
                data.equipableItems[y++] = m_equipableItemPages[x][z];
            }
        }
        return data;
    }



    /// <summary>
    /// Rebuilds pages from the page counts; saved entries past the array end become empty slots,
    /// and extra saved entries are dropped.
    /// </summary>
    public void Load(InventorySaveData saveData) {
        m_gold = saveData.gold;
        if (GoldValueChanged != null) {
            GoldValueChanged(m_gold);
        }

        // Replaces the pages built in Awake; the page count comes from the save, not from the
        // start page count.
        m_usableItemPages.Clear();
        int i, j;
        // Starts at zero and is bounds-checked before every read, so a short array never reads
        // past its end.
        int tempIndex = 0; // By pass the 0, since we need to verify before read
        for (i = 0; i < saveData.usableItemPageCount; i++) {
            ItemStack[] page = new ItemStack[m_maxSlotsPerPage];
            for (j = 0; j < page.Length; j++) {
                if (tempIndex < saveData.usableItems.Length) {
                    page[j] = saveData.usableItems[tempIndex];
                    ++tempIndex;
                }
                else {
                    // By default all slots are empty
                    page[j].itemType = ItemType.Usable;
                    page[j].id = EMPTY_ID;
                    page[j].stackSize = 0;
                }
            }
            m_usableItemPages.Add(page);
        }
        m_equipableItemPages.Clear();
        int x;
        int y;
        int tempIndex2 = 0; // By pass the 0, since we need to verify before read
        for (x = 0; x < saveData.equipableItemPageCount; x++) {
            ItemStack[] page = new ItemStack[m_maxSlotsPerPage];
            for (y = 0; y < page.Length; y++) {
                if (tempIndex2 < saveData.equipableItems.Length) {
                    page[y] = saveData.equipableItems[tempIndex2];
                    ++tempIndex2;
                }
                else {
                    // By default all slots are empty
                    page[y].itemType = ItemType.Equipable;
                    page[y].id = EMPTY_ID;
                    page[y].stackSize = 0;
                }
            }
            m_equipableItemPages.Add(page);
        }
    }

    private void RaiseSlotChangedEvent(ItemType itemType, int id, int pageIndex, int slotIndex) {
        if (SlotChanged != null) {
            SlotChanged(itemType, id, pageIndex, slotIndex);
        }
    }
    private void RaiseEquippedUsableChangedEvent(UsableItem item, PlayerClassType playerClass, PlayerEquipSlotType slotType) {
        if (EquippedUsableChanged != null) {
            EquippedUsableChanged(item, playerClass, slotType);
        }
    }
    private void RaiseConflictingItemUnEquippedEvent(PlayerEquipSlotType equipSlot) {
        if (ConflictingItemUnequipped != null) {
            ConflictingItemUnequipped(equipSlot);
        }
    }

    public delegate void SlotChangedDelegate(ItemType itemType, int id, int pageIndex, int slotIndex);
    public delegate void EquippedUsableChangedDelegate(UsableItem item, PlayerClassType playerClass, PlayerEquipSlotType slotType);
}
