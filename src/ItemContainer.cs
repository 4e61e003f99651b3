using System;
using System.Collections.Generic;
using Beldavik.Saving;
using UnityEngine;

/// <summary>
/// A small paged store of item stacks: a chest, a loot bag or a shop's stock. Usable items stack
/// up to their maximum, equipable items take a slot each; an id of -1 marks an empty slot. The
/// start items are what the scene puts in it; its contents are saved with the scene.
/// </summary>
public class ItemContainer : MonoBehaviour, ISavableComponent
{
    [Serializable]
    public class Page
    {
        public ItemStack[] items;
    }

    [MinValue(1)]
    [SerializeField]
    private int m_pageCount = 1;
    [MinValue(1)]
    [SerializeField]
    private int m_slotsPerPage = 8;
    [SerializeField]
    private ItemStack[] m_startItems;

    private List<Page> m_pages;

    public List<Page> Pages
    {
        get { return m_pages; }
    }

    public bool IsEmpty
    {
        get { return !HasSlot(false); }
    }

    public bool IsFull
    {
        get { return !HasSlot(true); }
    }

    protected virtual void Awake()
    {
        m_pages = new List<Page>();
        for (int i = 0; i < m_pageCount; i++)
        {
            Page page = new Page { items = new ItemStack[m_slotsPerPage] };
            for (int j = 0; j < m_slotsPerPage; j++)
            {
                page.items[j].id = Inventory.EMPTY_ID;
            }
            m_pages.Add(page);
        }

        if (m_startItems != null)
        {
            foreach (ItemStack stack in m_startItems)
            {
                if (stack.itemType == ItemType.Usable)
                {
                    AddUsableItem(stack.id, stack.stackSize);
                }
                else
                {
                    AddEquipableItem(stack.id);
                }
            }
        }
    }

    private bool HasSlot(bool empty)
    {
        foreach (Page page in m_pages)
        {
            foreach (ItemStack stack in page.items)
            {
                if ((stack.id == Inventory.EMPTY_ID) == empty)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Fills the stacks of this item first, then empty slots; returns how many could not be placed.
    /// </summary>
    public int AddUsableItem(int id, int quantity)
    {
        UsableItem item = ItemDatabase.GetUsable(id);
        if (item == null)
        {
            return quantity;
        }

        for (int pass = 0; pass < 2; pass++)
        {
            foreach (Page page in m_pages)
            {
                for (int j = 0; j < page.items.Length && quantity > 0; j++)
                {
                    bool fits = pass == 0
                        ? page.items[j].itemType == ItemType.Usable && page.items[j].id == id
                        : page.items[j].id == Inventory.EMPTY_ID;
                    int added = fits ? Mathf.Min(quantity, item.maxStackSize - page.items[j].stackSize) : 0;
                    if (added > 0)
                    {
                        page.items[j].itemType = ItemType.Usable;
                        page.items[j].id = id;
                        page.items[j].stackSize += added;
                        quantity -= added;
                    }
                }
            }
        }
        return quantity;
    }

    /// <summary>
    /// Puts the item in the first empty slot; false when there is none or the id is unknown.
    /// </summary>
    public bool AddEquipableItem(int id)
    {
        if (ItemDatabase.GetEquipable(id) == null)
        {
            return false;
        }

        foreach (Page page in m_pages)
        {
            for (int j = 0; j < page.items.Length; j++)
            {
                if (page.items[j].id == Inventory.EMPTY_ID)
                {
                    page.items[j].itemType = ItemType.Equipable;
                    page.items[j].id = id;
                    page.items[j].stackSize = 1;
                    return true;
                }
            }
        }
        return false;
    }

    public void ChangeUsableItemStackSize(int stackSize, int pageIndex, int slotIndex)
    {
        if (stackSize > 0)
        {
            m_pages[pageIndex].items[slotIndex].stackSize = stackSize;
        }
    }

    public void DestroyItem(ItemType type, int pageIndex, int slotIndex)
    {
        m_pages[pageIndex].items[slotIndex].itemType = type;
        m_pages[pageIndex].items[slotIndex].id = Inventory.EMPTY_ID;
        m_pages[pageIndex].items[slotIndex].stackSize = 0;
    }

    public virtual ComponentStorage Save(SavePass savePass)
    {
        return new ItemContainerSaveData { savePass = savePass, pageCount = m_pages.Count, items = SaveItems() };
    }

    public virtual void Load(ComponentStorage storage)
    {
        ItemContainerSaveData data = (ItemContainerSaveData)storage;
        LoadItems(data.pageCount, data.items);
    }

    protected ItemStack[] SaveItems()
    {
        List<ItemStack> items = new List<ItemStack>();
        foreach (Page page in m_pages)
        {
            items.AddRange(page.items);
        }
        return items.ToArray();
    }

    /// <summary>
    /// The saved slots, page after page, as many on each page as the save holds.
    /// </summary>
    protected void LoadItems(int pageCount, ItemStack[] items)
    {
        m_pages.Clear();
        int slots = items != null && pageCount > 0 ? items.Length / pageCount : 0;
        for (int i = 0; i < pageCount; i++)
        {
            Page page = new Page { items = new ItemStack[slots] };
            Array.Copy(items, i * slots, page.items, 0, slots);
            m_pages.Add(page);
        }
    }
}
