/*
 * Lists the items of one side as entries, shows a window of them in slots cloned from a template,
 * and moves the chosen entry to the other side through the inventory's or the container's own add
 * and remove calls. Refresh rebuilds the entries from the shown side and refills the slots after
 * every mode change, transfer, window move or new container, so entries always match the slots on
 * screen. OnEnter pauses the game and hides the player's UI until Close undoes both, raises Closed
 * and destroys the screen's parent object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace Beldavik.UI
{
    /// <summary>
    /// The screen of a container (a chest or a loot bag), driven as a menu state like the shop's
    /// screen. In Take mode its slots show what the container holds, in Give mode what the player's
    /// inventory holds that a container can store (each page's usable items, then its equipable
    /// ones). The selected item moves to the other side, a stack in the quantity that the popup
    /// asks; TransferAll moves everything shown that fits. The slots are a window of the items,
    /// moved on by ShowNextItems and ShowPreviousItems.
    /// </summary>
    public class UIItemContainerScreen : MenuState
    {
        /// <summary>
        /// One listed stack: its kind and item id, the page and slot it sits in on its own side
        /// (container or inventory), and how many it holds.
        /// </summary>
        private struct Entry
        {
            public ItemType type;
            public int id;
            public int page;
            public int index;
            public int stackSize;
        }

        [Header("Parameters")]
        [SerializeField] private UIQuantityPopup m_quantityPopup = null;
        [SerializeField] private GameObject m_itemSlotTemplate = null;
        [SerializeField] private RectTransform m_itemSlotRoot = null;
        /// <summary>
        /// How many slots are cloned in Awake; it is also the step by which the window moves.
        /// </summary>
        [SerializeField] private int m_numberOfSlots = 0;
        [SerializeField] private string m_transferSoundGroup = null;
        [SerializeField] private UIItemContainerTab[] m_tabs = null;

        private PlayerController m_playerController = null;
        private Inventory m_inventory = null;
        private ItemContainer m_container = null;
        private ItemContainerMode m_mode = ItemContainerMode.Take;
        private UIItemContainerSlot[] m_slots = null;
        private UIItemContainerSlot m_selectedSlot = null;
        private List<Entry> m_entries = new List<Entry>();
        /// <summary>
        /// Index in m_entries of the item in the first slot; the selected item's entry is
        /// m_firstEntry plus the slot's Index.
        /// </summary>
        private int m_firstEntry = 0;

        public event Action<UIItemContainerScreen> Closed;

        protected override void Awake()
        {
            base.Awake();

            m_playerController = PlayerController.GetInstance();
            m_inventory = m_playerController.Inventory;

            // The template is switched on only while cloning, as the shop's screen does.
            m_itemSlotTemplate.SetActive(true);
            // Each clone keeps its position as Index, and its click goes through
            // HandleSlotClicked.
            m_slots = new UIItemContainerSlot[m_numberOfSlots];
            for (int i = 0; i < m_slots.Length; i++)
            {
                GameObject o = Instantiate(m_itemSlotTemplate);
                o.transform.SetParent(m_itemSlotRoot, false);
                m_slots[i] = o.GetComponent<UIItemContainerSlot>();
                m_slots[i].Index = i;
                m_slots[i].Clicked += HandleSlotClicked;
            }
            m_itemSlotTemplate.SetActive(false);

            foreach (UIItemContainerTab tab in m_tabs)
            {
                tab.Clicked += HandleTabClicked;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // The tabs are told the current mode before the list is built, so they show the mode
            // that was last left.
            OnModeChanged();
            Refresh();
            m_playerController.UI.SetActive(false);
            // Only Close unpauses the game.
            TimeManager.Pause();
        }

        public void SetItemContainer(ItemContainer container)
        {
            m_container = container;
            Refresh();
        }

        public void Close()
        {
            TimeManager.UnPause();
            m_playerController.UI.SetActive(true);
            if (Closed != null)
            {
                Closed(this);
            }
            // The screen sits under a parent object, and destroying that parent removes the whole
            // screen.
            Destroy(gameObject.transform.parent.gameObject);
        }

        public void ShowNextItems()
        {
            // Moves on only if the next window would show at least one item: with 8 slots and 12
            // entries, 0 becomes 8; with exactly 8 entries it stays at 0.
            if (m_firstEntry + m_slots.Length < m_entries.Count)
            {
                m_firstEntry += m_slots.Length;
                Refresh();
            }
        }

        public void ShowPreviousItems()
        {
            // Clamped at 0, so from 0 it stays at 0 and Refresh only rebuilds the list.
            m_firstEntry = Mathf.Max(m_firstEntry - m_slots.Length, 0);
            Refresh();
        }

        /// <summary>
        /// Moves the selected item; for a stack of more than one the popup asks how many.
        /// </summary>
        public void TransferSelectedItem()
        {
            // Refresh clears the selection, so any selected slot was picked from the current
            // window and its entry index is valid.
            if (m_selectedSlot == null)
            {
                return;
            }

            Entry entry = m_entries[m_firstEntry + m_selectedSlot.Index];
            if (entry.stackSize > 1)
            {
                // The popup runs as a coroutine, so the transfer and Refresh happen only after the
                // player has chosen a quantity.
                StartCoroutine(TransferQuantity(entry));
            }
            else
            {
                Transfer(entry, 1);
                Refresh();
            }
        }

        public void TransferAll()
        {
            // Each entry is offered its whole stack; what does not fit stays, and Refresh runs
            // once at the end.
            foreach (Entry entry in m_entries)
            {
                Transfer(entry, entry.stackSize);
            }
            Refresh();
        }

        private IEnumerator TransferQuantity(Entry entry)
        {
            // A null task moves nothing and leaves the list as it was.
            UIQuantityPopup.Task task = m_quantityPopup.Open(1, entry.stackSize);
            if (task != null)
            {
                yield return task;
                Transfer(entry, task.Quantity);
                Refresh();
            }
        }

        /// <summary>
        /// Moves what the other side has room for; the rest stays where it was.
        /// </summary>
        private void Transfer(Entry entry, int quantity)
        {
            bool take = m_mode == ItemContainerMode.Take;
            int moved;
            if (entry.type == ItemType.Usable)
            {
                // The add call's result is subtracted from the quantity asked, so moved is what
                // went across: asking 6 of a stack of 10 and getting 2 back gives moved 4.
                moved = quantity - (take ? m_inventory.AddUsableItem(entry.id, quantity) : m_container.AddUsableItem(entry.id, quantity));
            }
            else
            {
                // An equipable item goes as one whole item or not at all.
                moved = (take ? m_inventory.AddEquipableItem(entry.id) : m_container.AddEquipableItem(entry.id)) ? 1 : 0;
            }

            if (moved <= 0)
            {
                return;
            }
            // A partly moved stack stays on its side with what is left: for that stack of 10 with
            // 4 moved, the source slot is set to 6.
            if (moved < entry.stackSize && take)
            {
                m_container.ChangeUsableItemStackSize(entry.stackSize - moved, entry.page, entry.index);
            }
            else if (moved < entry.stackSize)
            {
                m_inventory.ChangeUsableItemStackSize(entry.stackSize - moved, entry.page, entry.index);
            }
            else if (take)
            {
                m_container.DestroyItem(entry.type, entry.page, entry.index);
            }
            else
            {
                m_inventory.DestroyInventoryItemInSlot(entry.type, entry.page, entry.index);
            }
            // The sound plays only when something moved, since a zero move returned earlier.
            MasterAudio.PlaySound(m_transferSoundGroup);
        }

        /// <summary>
        /// Lists the items of the side shown and fills the slots from the window's first item.
        /// </summary>
        private void Refresh()
        {
            if (m_selectedSlot != null)
            {
                m_selectedSlot.OnDeselected();
                m_selectedSlot = null;
            }

            m_entries.Clear();
            // With no container set the list stays empty and every slot is hidden.
            if (m_container != null && m_mode == ItemContainerMode.Take)
            {
                for (int i = 0; i < m_container.Pages.Count; i++)
                {
                    for (int j = 0; j < m_container.Pages[i].items.Length; j++)
                    {
                        ItemStack stack = m_container.Pages[i].items[j];
                        AddEntry(stack.itemType, stack.id, i, j, stack.stackSize);
                    }
                }
            }
            else if (m_container != null)
            {
                // The inventory's usable page count sets how many pages are read, and each page
                // lists its usable slots before its equipable ones.
                for (int i = 0; i < m_inventory.GetPageCount(ItemType.Usable); i++)
                {
                    foreach (ItemType type in new[] { ItemType.Usable, ItemType.Equipable })
                    {
                        for (int j = 0; j < m_inventory.MaxSlotsPerPage; j++)
                        {
                            AddEntry(type, m_inventory.GetSlotID(type, i, j), i, j, m_inventory.GetSlotStackSize(type, i, j));
                        }
                    }
                }
            }

            // Pulls the window back while it starts past the list's end, for example after a
            // transfer emptied its last items: with 8 slots, first entry 16 and 10 entries it
            // becomes 8; with no entries it ends at 0.
            while (m_firstEntry > 0 && m_firstEntry >= m_entries.Count)
            {
                m_firstEntry = Mathf.Max(m_firstEntry - m_slots.Length, 0);
            }

            for (int i = 0; i < m_slots.Length; i++)
            {
                if (m_firstEntry + i >= m_entries.Count)
                {
                    m_slots[i].Hide();
                    continue;
                }

                Entry entry = m_entries[m_firstEntry + i];
                m_slots[i].Show();
                m_slots[i].Content = entry.type;
                m_slots[i].ContentID = entry.id;
                m_slots[i].ContentPage = entry.page;
                m_slots[i].ContentIndex = entry.index;
                // The icon comes from the item database by id, from the usable or the equipable
                // table as the kind says.
                m_slots[i].SetIcon(entry.type == ItemType.Usable ? ItemDatabase.GetUsable(entry.id).inventoryIcon : ItemDatabase.GetEquipable(entry.id).inventoryIcon);
                m_slots[i].SetStackSize(entry.stackSize);
            }
        }

        /// <summary>
        /// Empty slots and the bare fists are not items; quest items, keys and gold stay with the
        /// player.
        /// </summary>
        private void AddEntry(ItemType type, int id, int page, int index, int stackSize)
        {
            if (id == Inventory.EMPTY_ID || (type == ItemType.Equipable && id == ItemDatabase.FistsItemID)
                || (type == ItemType.Usable && m_mode == ItemContainerMode.Give && !ItemDatabase.GetUsable(id).CanBeStoredInContainer))
            {
                return;
            }
            m_entries.Add(new Entry { type = type, id = id, page = page, index = index, stackSize = stackSize });
        }

        private void HandleSlotClicked(UIItemContainerSlot slot)
        {
            if (m_selectedSlot != null)
            {
                m_selectedSlot.OnDeselected();
            }
            m_selectedSlot = slot;
            slot.OnSelected();
        }

        private void HandleTabClicked(UIItemContainerTab tab)
        {
            // Clicking the tab of the current mode does nothing; a new mode starts its window at
            // the first item.
            if (m_mode != tab.Mode)
            {
                m_mode = tab.Mode;
                m_firstEntry = 0;
                Refresh();
                OnModeChanged();
            }
        }

        private void OnModeChanged()
        {
            foreach (UIItemContainerTab tab in m_tabs)
            {
                tab.OnModeChanged(m_mode);
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added in the editor, giving the menu state its
        /// default ID.
        /// </summary>
        private void Reset()
        {
            ID = "UIItemContainerScreen";
        }
    }
}
