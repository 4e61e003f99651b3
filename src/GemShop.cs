/*
 * Keeps a tiered stock of item stacks for a gem shop and exposes the subset the player can
 * currently see. Item stacks live in m_itemTiers; UpdateItemPool rebuilds Items as tier/index
 * pairs pointing back into those arrays, which GetItemStack resolves. Purchased or destroyed slots
 * are blanked in place (id -1) rather than removed, so existing pairs keep their positions. Save
 * flattens the tiers into one list with per-tier counts, Load rebuilds them in that same order,
 * and both Awake and Load then drop world map keys already recorded as owned.
 */
using System;
using System.Collections.Generic;
using Beldavik.Saving;
using UnityEngine;

public class GemShop : MonoBehaviour
{
    [SerializeField]
    private int m_levelRange;
    
    [SerializeField]
    private List<ItemTier> m_itemTiers;

    private ILeveledCharacter m_playerCharacter;
    
    private List<Item> m_items;
    private int m_currentTier;
    
    private void Awake()
    {
        m_items = new List<Item>();
        // Starts at one unlocked tier, or zero when no tiers are configured, so the loops below
        // never index past the list.
        m_currentTier = Mathf.Min(1, m_itemTiers.Count);
        PurgePurchasedItems();
        
        PlayerController controller = PlayerController.GetInstance();
        m_playerCharacter = controller.GetComponent<PlayerCharacter>();
    }
    
    /// <summary>
    /// Holds only what the last UpdateItemPool call produced; it stays empty until that method
    /// runs, including after Load.
    /// </summary>
    public List<Item> Items { get { return m_items; } }

    public void IncreaseItemTier()
    {
        m_currentTier = Mathf.Min(m_currentTier + 1, m_itemTiers.Count);
    }
    public void UpdateItemPool()
    {
        m_items.Clear();

        for (int tier = 0; tier < m_currentTier; tier++)
        {
            ItemTier itemTier = m_itemTiers[tier];
            
            for (int i = 0; i < itemTier.items.Length; i++)
            {
                if (itemTier.items[i].id == -1)
                {
                    continue;
                }

                if (itemTier.items[i].itemType == ItemType.Usable)
                {
                    m_items.Add(new Item(tier, i));
                }
                else
                {
                    EquipableItem eItem = ItemDatabase.GetEquipable(itemTier.items[i].id);
                    
                    // Inclusive level window: for example, with player level 10 and m_levelRange
                    // 2, only equipables requiring level 8 through 12 are listed. Usable items
                    // skip this check.
                    if (eItem.requiredLevel >= m_playerCharacter.Level - m_levelRange && eItem.requiredLevel <= m_playerCharacter.Level + m_levelRange)
                    {
                        m_items.Add(new Item(tier, i));
                    }
                }
            }
        }
    }
    
    public ItemStack GetItemStack(Item item)
    {
        return GetItemStack(item.tier, item.index);
    }
    
    public ItemStack GetItemStack(int tier, int index)
    {
        if (tier < 0 || tier >= m_itemTiers.Count)
        {
            throw new IndexOutOfRangeException("Item tier is out of range");
        }

        if (index < 0 || index >= m_itemTiers[tier].items.Length)
        {
            throw new IndexOutOfRangeException("Item index is out of range");
        }

        return m_itemTiers[tier].items[index];
    }

    public void ChangeUsableItemStackSize(int stackSize, int tier, int index)
    {
        // Bad indices or a non-positive size are ignored silently rather than thrown, unlike
        // GetItemStack.
        if (tier < 0 || tier >= m_itemTiers.Count || index < 0 || index >= m_itemTiers[tier].items.Length || stackSize <= 0)
        {
            return;
        }

        if (m_itemTiers[tier].items[index].itemType == ItemType.Usable)
        {
            m_itemTiers[tier].items[index].stackSize = stackSize;
        }
    }
    
    public void DestroyItem(int tier, int itemIndex)
    {
        if (tier < 0 || tier >= m_itemTiers.Count || itemIndex < 0 || itemIndex >= m_itemTiers[tier].items.Length)
        {
            return;
        }

        // Marking the slot empty keeps the array length unchanged, so other tier/index pairs still
        // point at the same stacks.
        m_itemTiers[tier].items[itemIndex].id = -1;
        m_itemTiers[tier].items[itemIndex].stackSize = 0;
    }
    
    public GlobalItemShopSaveData Save()
    {
        GlobalItemShopSaveData data = new GlobalItemShopSaveData();
        
        // Per-tier lengths let Load split the flat list back into tiers: for example, counts [3,
        // 2] mean the first three entries belong to tier 0 and the next two to tier 1.
        data.itemCountPerTier = new int[m_itemTiers.Count];
        data.items = new List<ItemStack>();
        data.currentTier = m_currentTier;
        
        for (int tier = 0; tier < m_itemTiers.Count; tier++)
        {
            data.itemCountPerTier[tier] = m_itemTiers[tier].items.Length;
            
            for (int i = 0; i < m_itemTiers[tier].items.Length; i++)
            {
                data.items.Add(m_itemTiers[tier].items[i]);
            }
        }
        
        return data;
    }
    
    public void Load(GlobalItemShopSaveData saveData)
    {
        if (saveData == null)
        {
            return;
        }
        
        m_currentTier = saveData.currentTier;
        // Replaces the configured tiers entirely; tier names are not saved, so rebuilt tiers have
        // none.
        m_itemTiers.Clear();
        
        int offset = 0;
        
        for (int t = 0; t < saveData.itemCountPerTier.Length; t++)
        {
            ItemTier itemTier = new ItemTier();
            itemTier.items = new ItemStack[saveData.itemCountPerTier[t]];
            
            for (int i = 0; i < itemTier.items.Length; i++)
            {
                itemTier.items[i] = saveData.items[offset++];
            }
            
            m_itemTiers.Add(itemTier);
        }
        
        PurgePurchasedItems();
    }

    private void PurgePurchasedItems()
    {
        for (int tier = 0; tier < m_itemTiers.Count; tier++)
        {
            for (int i = 0; i < m_itemTiers[tier].items.Length; i++)
            {
                if (m_itemTiers[tier].items[i].itemType == ItemType.Usable &&
                    m_itemTiers[tier].items[i].id != -1)
                {
                    UsableItem item = ItemDatabase.GetUsable(m_itemTiers[tier].items[i].id);

                    // The cloud storage flag keyed by worldMapKeyID marks a key the player already
                    // has, so that key is cleared from the stock.
                    if (item.type == UsableType.WorldMapKey &&
                        SaveSystem.CloudStorage.GetBool(item.worldMapKeyID, false))
                    {
                        m_itemTiers[tier].items[i].id = -1;
                        m_itemTiers[tier].items[i].stackSize = 0;
                    }
                }
            }
        }
    }
    
    [System.Serializable]
    private class ItemTier
    {
        public string name;
        public ItemStack[] items = new ItemStack[] { };
    }
    
    [System.Serializable]
    public struct Item
    {
        public readonly int tier;
        public readonly int index;

        public Item(int tier, int index)
        {
            this.tier = tier;
            this.index = index;
        }
    }
}
