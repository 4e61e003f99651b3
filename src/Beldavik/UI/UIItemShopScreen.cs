/*
 * Runs a shop menu that lists, in a fixed pool of slots, either the shop's stock (Buy mode) or the
 * player's inventory (Sell mode), and trades one item per transaction. The slots are cloned once
 * from a template in Awake. Paging keeps a cursor of page, item index and item type, read from the
 * first or last visible slot and advanced by the matching Find helper for the current mode.
 * Selecting a slot fills the details panel, MakeTransaction swaps gold for the item, and
 * DestroySlotContent shifts the later slots left so the visible run stays contiguous. SetItemShop
 * must supply a shop before any slot is filled. OnEnter pauses time and hides the player UI, and
 * Close undoes both and destroys the parent object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DarkTonic.MasterAudio;
using Beldavik.Saving;

namespace Beldavik.UI
{
    public class UIItemShopScreen : MenuState
    {
        [Header("Parameters")]
        [SerializeField] private UIDialogBox m_dialogBox = null;
        [SerializeField] private Text m_playerGoldText = null;
        [SerializeField] private Image m_itemIconImage = null;
        [SerializeField] private Text m_itemNameText = null;
        [SerializeField] private Text m_itemLevelText = null;
        [SerializeField] private Text m_itemDescriptionText = null;
        [SerializeField] private Text m_itemStatsText = null;
        [SerializeField] private Button m_transactionButton = null;
        [SerializeField] private Button m_goldExchangeButton = null;
        [SerializeField] private GameObject m_itemSlotTemplate = null;
        [SerializeField] private RectTransform m_itemSlotRoot = null;
        /// <summary>
        /// Number of slots cloned in CreateItemSlots, which is also how many items one page of
        /// paging shows.
        /// </summary>
        [SerializeField] private int m_numberOfSlots = 0;
        /// <summary>
        /// Sound group passed to MasterAudio after each successful purchase.
        /// </summary>
        [SerializeField] private string m_transactionSoundGroup = null;
        [SerializeField] private UIItemShopTab[] m_tabs = null;

        [Header("Transitions")]
        [SerializeField] private UnityEvent m_onShowGoldExchangeScreen = null;

        private PlayerController m_playerController = null;
        private Inventory m_inventory = null;
        private ItemShop m_itemShop = null;
        /// <summary>
        /// Chooses the data source (shop pages or inventory slots) for every lookup and chooses
        /// BuyValue or SellValue when prices are scaled.
        /// </summary>
        private UIItemShopMode m_mode = UIItemShopMode.Buy;
        /// <summary>
        /// Null when nothing is selected; the transaction button is interactable only while this is
        /// set.
        /// </summary>
        private UIItemShopSlot m_selectedSlot = null;
        /// <summary>
        /// Index in this array equals each slot's Index. The visible slots always form one
        /// contiguous run, which the paging and shifting code relies on.
        /// </summary>
        private UIItemShopSlot[] m_slots = null;

        public event Action<UIItemShopScreen> Closed;

        // MONOBEHAVIOUR METHODS

        protected override void Awake()
        {
            base.Awake();

            // Requires a PlayerController instance that carries an Inventory component.
            m_playerController = PlayerController.GetInstance();
            m_inventory = m_playerController.GetComponent<Inventory>();
            m_itemShop = null;
            m_selectedSlot = null;
            m_mode = UIItemShopMode.Buy;

            // Unsubscribed in OnDestroy.
            m_inventory.GoldValueChanged += HandleGoldValueChanged;
            m_playerGoldText.text = m_inventory.Gold.ToString();
            // The details panel stays hidden until a slot is selected.
            HideItemProperties();
            CreateItemSlots();

            for (int i = 0; i < m_tabs.Length; ++i)
            {
                m_tabs[i].Clicked += HandleTabClicked;
            }

            m_transactionButton.interactable = false;
            // The button label is the enum name of the mode, so it reads the same as the active
            // tab's mode.
            m_transactionButton.GetComponentInChildren<Text>().text = m_mode.ToString();
        }

        private void CreateItemSlots()
        {
            // The template is activated while it is cloned so that each clone starts active and
            // its Awake runs at once, hiding it; afterwards the template itself is deactivated so
            // it never shows as a slot.
            m_itemSlotTemplate.SetActive(true);

            m_slots = new UIItemShopSlot[m_numberOfSlots];

            for (int i = 0; i < m_slots.Length; i++)
            {
                GameObject o = GameObject.Instantiate(m_itemSlotTemplate);
                // Passing false keeps the template's local layout values under the new parent.
                o.transform.SetParent(m_itemSlotRoot, false);
                // Sibling order follows array order, so slot i is drawn at position i.
                o.transform.SetAsLastSibling();

                m_slots[i] = o.GetComponent<UIItemShopSlot>();
                m_slots[i].Index = i;
                m_slots[i].Clicked += HandleSlotClicked;
                // The slot's own Awake already hid it, so this call normally has no effect.
                m_slots[i].Hide();
            }

            m_itemSlotTemplate.SetActive(false);
        }

        private void OnDestroy()
        {
            // Handlers are removed in the same way Awake added them.
            if (m_inventory != null)
            {
                m_inventory.GoldValueChanged -= HandleGoldValueChanged;
            }

            for (int i = 0; i < m_slots.Length; ++i)
            {
                m_slots[i].Clicked -= HandleSlotClicked;
            }

            for (int i = 0; i < m_tabs.Length; ++i)
            {
                m_tabs[i].Clicked -= HandleTabClicked;
            }
        }

        // PUBLIC METHODS

        public override void OnEnter()
        {
            base.OnEnter();

            // Refreshes the tab sprites for the current mode.
            OnModeChanged();
            // Clears any selection left from an earlier visit before the slots are refilled.
            ClearAllSlots();

            // Without a shop the slots stay empty until SetItemShop supplies one.
            if (m_itemShop != null)
            {
                ShowNextItems();
            }

            // The gold exchange button appears only when CurrencyService reports that it is
            // available.
            m_goldExchangeButton.gameObject.SetActive(CurrencyService.IsAvailable);
            m_playerController.UI.SetActive(false);
            // Time stays paused until Close calls TimeManager.UnPause.
            TimeManager.Pause();
        }

        public override void OnExit()
        {
            base.OnExit();

			// Check if there are any events that require an autosave
			if (SaveSystem.IsAutoSaveRequired)
			{
				// The flag is cleared before saving so a later exit does not save again unless
				// something sets it anew.
				SaveSystem.IsAutoSaveRequired = false;
				SaveSystem.AutoSave();
			}
        }

        public void Close()
        {
            TimeManager.UnPause();
            m_playerController.UI.SetActive(true);
            // Handlers run before the objects are destroyed, so they still see a live screen.
            RaiseClosedEvent();
            // Destroys the parent object, which takes this screen with it and triggers OnDestroy.
            Destroy(gameObject.transform.parent.gameObject);
        }

        public void ShowGoldExchangeScreen()
        {
            m_onShowGoldExchangeScreen.Invoke();
        }

        public void SetItemShop(ItemShop itemShop)
        {
            // Only the first non-null shop is accepted; later calls are ignored while a shop is
            // set.
            if (m_itemShop == null && itemShop != null)
            {
                m_itemShop = itemShop;
                ClearAllSlots();
                ShowNextItems();
            }
        }

        public void ShowNextItems()
        {
            // Public entry point that discards whether any slot was filled.
            InternalShowNextItems();
        }

        private bool InternalShowNextItems()
        {
            // Find the last showing slot
            int fillIndex = -1;

            // The cursor is taken from the last visible slot. With no slot visible, the cursor is
            // (Usable, page 0, index -1), so the search starts at item 0 of page 0.
            for (int i = m_slots.Length - 1; i >= 0; --i)
            {
                if (!m_slots[i].IsHidden)
                {
                    fillIndex = i;
                    break;
                }
            }

            // Determine the index from where to start populating the slots
            ItemType itemType = fillIndex >= 0 ? m_slots[fillIndex].Content : ItemType.Usable;
            int itemIndex = fillIndex >= 0 ? m_slots[fillIndex].ContentIndex : -1;
            int pageIndex = fillIndex >= 0 ? m_slots[fillIndex].ContentPage : 0;
            int slotIndex = 0;
            bool clearSlots = false;
            bool hasItem = false;

            // Slots are cleared only once a next item is actually found. At the end of the list
            // the current page therefore stays on screen instead of going blank.
            do
            {
                if (m_mode == UIItemShopMode.Buy)
                {
                    hasItem = FindNextShopItem(ref pageIndex, ref itemIndex, ref itemType);
                }
                else
                {
                    hasItem = FindNextPlayerItem(ref pageIndex, ref itemIndex, ref itemType);
                }

                if (!hasItem)
                {
                    break;
                }
                else if (fillIndex >= 0 && !clearSlots)
                {
                    ClearAllSlots();
                    clearSlots = true;
                }

                UpdateSlotContent(itemType, pageIndex, itemIndex, slotIndex);
                ++slotIndex;
            }
            while (slotIndex < m_slots.Length);

            // True when at least one slot was filled.
            return slotIndex != 0;
        }

        public void ShowPreviousItems()
        {
            InternalShowPreviousItems();
        }

        private bool InternalShowPreviousItems()
        {
            // Find the first showing slot
            int fillIndex = -1;

            // The cursor is the first visible slot; with none visible there is nothing to step
            // back from.
            for (int i = 0; i < m_slots.Length; ++i)
            {
                if (!m_slots[i].IsHidden)
                {
                    fillIndex = i;
                    break;
                }
            }

            if (fillIndex < 0)
            {
                return false;
            }

            // Determine the index from where to start populating the slots
            ItemType itemType = m_slots[fillIndex].Content;
            int itemIndex = m_slots[fillIndex].ContentIndex;
            int pageIndex = m_slots[fillIndex].ContentPage;
            // Slots are filled from the last one downward so that earlier items land to the left.
            // If fewer items remain than there are slots, the leading slots stay hidden.
            int slotIndex = m_slots.Length - 1;
            bool clearSlots = false;
            bool hasItem = false;

            do
            {
                if (m_mode == UIItemShopMode.Buy)
                {
                    hasItem = FindPreviousShopItem(ref pageIndex, ref itemIndex, ref itemType);
                }
                else
                {
                    hasItem = FindPreviousPlayerItem(ref pageIndex, ref itemIndex, ref itemType);
                }

                if (!hasItem)
                {
                    break;
                }
                else if (!clearSlots)
                {
                    ClearAllSlots();
                    clearSlots = true;
                }

                UpdateSlotContent(itemType, pageIndex, itemIndex, slotIndex);
                --slotIndex;
            }
            while (slotIndex >= 0);

            // True when at least one slot was filled.
            return slotIndex != m_slots.Length - 1;
        }

        /// <summary>
        /// Attempts to buy or sell the item that is selected. If the item can't be bought
        /// or sold then it notifies the player through a dialog box.
        /// </summary>
        public void MakeTransaction()
        {
            // Does nothing without a selection.
            if (m_selectedSlot != null)
            {
                if (m_mode == UIItemShopMode.Buy)
                {
                    BuySelectedItem();
                }
                else
                {
                    SellSelectedItem();
                }
            }
        }

        private void BuySelectedItem()
        {
            // ContentPrice was already scaled by the shop's BuyValue when the slot was filled.
            if (m_inventory.Gold < m_selectedSlot.ContentPrice)
            {
                m_dialogBox.Open("You don't have enough gold to buy this item.", UIDialogBox.ButtonLayout.OK);
                return;
            }

            // The index is saved here because DeselectCurrentSlot nulls m_selectedSlot before
            // DestroySlotContent needs it.
            int slotIndex = m_selectedSlot.Index;

            if (m_selectedSlot.Content == ItemType.Usable)
            {
                // The return value is the count that did not fit, so 0 means the single unit was
                // added.
                int leftOver = m_inventory.AddUsableItem(m_selectedSlot.ContentID, 1);

                if (leftOver == 0)
                {
                    // It can still be bought and added to the inventory
                    if (m_selectedSlot.ContentStackSize > 1)
                    {
                        // The item still has more quantity in the shop
                        m_itemShop.ChangeUsableItemStackSize(m_selectedSlot.ContentStackSize - 1,
                            m_selectedSlot.ContentPage, m_selectedSlot.ContentIndex);

                        // Gold is taken only after the inventory has accepted the item.
                        m_inventory.RemoveGold(m_selectedSlot.ContentPrice);
                        m_selectedSlot.SetStackSize(m_selectedSlot.ContentStackSize - 1);
                    }
                    else
                    {
                        // This was the last serial of the item, remove it from the shop
                        m_inventory.RemoveGold(m_selectedSlot.ContentPrice);
                        // The last unit removes the shop entry, and DestroySlotContent then shifts
                        // the later slots into the gap.
                        DeselectCurrentSlot();
                        DestroySlotContent(slotIndex);
                    }

                    MasterAudio.PlaySound(m_transactionSoundGroup);
                }
                else
                {
                    m_dialogBox.Open("You don't have enough free space in the inventory to buy this item.",
                        UIDialogBox.ButtonLayout.OK);
                }
            }
            else
            {
                // Equipables always have a stack size of 0 in a slot, so a successful purchase
                // always removes the whole shop entry.
                if (m_inventory.AddEquipableItem(m_selectedSlot.ContentID))
                {
                    m_inventory.RemoveGold(m_selectedSlot.ContentPrice);
                    DeselectCurrentSlot();
                    DestroySlotContent(slotIndex);
                    MasterAudio.PlaySound(m_transactionSoundGroup);
                }
                else
                {
                    m_dialogBox.Open("You don't have enough free space in the inventory to buy this item.",
                        UIDialogBox.ButtonLayout.OK);
                }
            }
        }

        private void SellSelectedItem()
        {
            int slotIndex = m_selectedSlot.Index;

            if (m_selectedSlot.Content == ItemType.Usable)
            {
                // A usable leaves the inventory only if it is sellable and the shop has room. The
                // gold added is the price scaled by SellValue.
                UsableItem usable = ItemDatabase.GetUsable(m_selectedSlot.ContentID);

                if (usable.CanBeSold)
                {
                    if (m_itemShop.AddUsableItem(usable))
                    {
                        // More than one unit decrements the inventory stack and updates the slot
                        // in place; the last unit destroys the inventory entry through
                        // DestroySlotContent.
                        if (m_selectedSlot.ContentStackSize > 1)
                        {
                            // The item still has more quantity in the inventory
                            m_inventory.ChangeUsableItemStackSize(
                                m_selectedSlot.ContentStackSize - 1,
                                m_selectedSlot.ContentPage,
                                m_selectedSlot.ContentIndex);

                            m_inventory.AddGold(m_selectedSlot.ContentPrice);
                            m_selectedSlot.SetStackSize(m_selectedSlot.ContentStackSize - 1);
                        }
                        else
                        {
                            // This was the last serial of the item, remove it from the inventory
                            m_inventory.AddGold(m_selectedSlot.ContentPrice);
                            DeselectCurrentSlot();
                            DestroySlotContent(slotIndex);
                        }
                    }
                    else
                    {
                        m_dialogBox.Open("The shop doesn't have enough free space for you to sell this item.",
                            UIDialogBox.ButtonLayout.OK);
                    }
                }
                else
                {
                    m_dialogBox.Open("The item you are trying to sell is a quest item and can't be sold.",
                        UIDialogBox.ButtonLayout.OK);
                }
            }
            else
            {
                // The inventory entry is destroyed only after the shop has accepted the equipable.
                if (m_itemShop.AddEquipableItem(ItemDatabase.GetEquipable(m_selectedSlot.ContentID)))
                {
                    m_inventory.AddGold(m_selectedSlot.ContentPrice);
                    DeselectCurrentSlot();
                    DestroySlotContent(slotIndex);
                }
                else
                {
                    m_dialogBox.Open("The shop doesn't have enough free space for you to sell this item.",
                        UIDialogBox.ButtonLayout.OK);
                }
            }
        }

        // PRIVATE METHODS

        private bool FindNextShopItem(ref int pageIndex, ref int itemIndex, ref ItemType itemType)
        {
            // Scans forward from the item after the cursor. When a page runs out, itemIndex resets
            // to -1 so the next page starts at index 0. For example, cursor (page 0, 3) on a
            // 4-item page moves straight to page 1, index 0. Bare fists and empty entries are
            // skipped.
            for (int i = pageIndex; i < m_itemShop.Pages.Count; i++)
            {
                for (int j = itemIndex + 1; j < m_itemShop.Pages[i].items.Length; j++)
                {
                    // Skip the bare fists
                    if (m_itemShop.Pages[i].items[j].itemType == ItemType.Equipable
                        && m_itemShop.Pages[i].items[j].id == ItemDatabase.FistsItemID)
                    {
                        continue;
                    }

                    // Skip empty slots
                    if (m_itemShop.Pages[i].items[j].id == Inventory.EMPTY_ID)
                    {
                        continue;
                    }

                    pageIndex = i;
                    itemIndex = j;
                    itemType = m_itemShop.Pages[i].items[j].itemType;
                    return true;
                }

                // If nothing is found, the ref arguments are left with changed values, and callers
                // ignore them in that case.
                itemIndex = -1;
            }

            return false;
        }

        private bool FindNextPlayerItem(ref int pageIndex, ref int itemIndex, ref ItemType itemType)
        {
            // Each inventory page holds MaxSlotsPerPage usable slots followed, in visiting order,
            // by MaxSlotsPerPage equipable slots. The page limit is taken from GetPageCount for
            // the type the cursor holds on entry.
            int maxPageCount = m_inventory.GetPageCount(itemType);
            int usableStartIndex = m_inventory.MaxSlotsPerPage;
            int equipableStartIndex = 0;

            for (int i = pageIndex; i < maxPageCount; i++)
            {
                // The cursor's type decides where to resume. Usable at k resumes usables at k+1
                // and then equipables from 0. Equipable at k skips every usable and resumes
                // equipables at k+1. For example, with 8 slots per page and cursor (Usable, 7),
                // the usable loop is empty and the equipables are scanned from 0.
                usableStartIndex = (itemType == ItemType.Usable) ? (itemIndex + 1) : m_inventory.MaxSlotsPerPage;
                equipableStartIndex = (itemType == ItemType.Equipable) ? (itemIndex + 1) : 0;

                for (int j = usableStartIndex; j < m_inventory.MaxSlotsPerPage; j++)
                {
                    if (m_inventory.GetSlotID(ItemType.Usable, i, j) != Inventory.EMPTY_ID)
                    {
                        itemType = ItemType.Usable;
                        pageIndex = i;
                        itemIndex = j;
                        return true;
                    }
                }

                for (int j = equipableStartIndex; j < m_inventory.MaxSlotsPerPage; j++)
                {
                    int itemID = m_inventory.GetSlotID(ItemType.Equipable, i, j);

                    if (itemID != Inventory.EMPTY_ID && itemID != ItemDatabase.FistsItemID)
                    {
                        itemType = ItemType.Equipable;
                        pageIndex = i;
                        itemIndex = j;
                        return true;
                    }
                }

                // Resets to (Usable, -1) so the next page starts at usable slot 0.
                itemIndex = -1;
                itemType = ItemType.Usable;
            }

            return false;
        }

        private bool FindPreviousShopItem(ref int pageIndex, ref int itemIndex, ref ItemType itemType)
        {
            // Mirror of FindNextShopItem, scanning backward from the item before the cursor and
            // skipping the same entries.
            for (int i = pageIndex; i >= 0; i--)
            {
                for (int j = itemIndex - 1; j >= 0; j--)
                {
                    // Skip the bare fists
                    if (m_itemShop.Pages[i].items[j].itemType == ItemType.Equipable
                        && m_itemShop.Pages[i].items[j].id == ItemDatabase.FistsItemID)
                    {
                        continue;
                    }

                    // Skip empty slots
                    if (m_itemShop.Pages[i].items[j].id == Inventory.EMPTY_ID)
                    {
                        continue;
                    }

                    pageIndex = i;
                    itemIndex = j;
                    itemType = m_itemShop.Pages[i].items[j].itemType;
                    return true;
                }

                // Set to the item count of the page just scanned, so the earlier page is entered
                // at that count minus one.
                itemIndex = m_itemShop.Pages[i].items.Length;
            }

            return false;
        }

        private bool FindPreviousPlayerItem(ref int pageIndex, ref int itemIndex, ref ItemType itemType)
        {
            int usableStartIndex = m_inventory.MaxSlotsPerPage - 1;
            int equipableStartIndex = -1;
            int itemID = -1;

            for (int i = pageIndex; i >= 0; i--)
            {
                // Reverse of the forward order: equipables are scanned downward first, then
                // usables. A Usable cursor at k skips equipables (start -1) and scans usables from
                // k-1. An Equipable cursor at k scans equipables from k-1 and then every usable.
                usableStartIndex = (itemType == ItemType.Usable) ? (itemIndex - 1): m_inventory.MaxSlotsPerPage - 1;
                equipableStartIndex = (itemType == ItemType.Equipable) ? (itemIndex - 1) : -1;

                for (int j = equipableStartIndex; j >= 0; j--)
                {
                    itemID = m_inventory.GetSlotID(ItemType.Equipable, i, j);

                    if (itemID != Inventory.EMPTY_ID && itemID != ItemDatabase.FistsItemID)
                    {
                        itemType = ItemType.Equipable;
                        pageIndex = i;
                        itemIndex = j;
                        return true;
                    }
                }

                for (int j = usableStartIndex; j >= 0; j--)
                {
                    itemID = m_inventory.GetSlotID(ItemType.Usable, i, j);

                    if (itemID != Inventory.EMPTY_ID)
                    {
                        itemType = ItemType.Usable;
                        pageIndex = i;
                        itemIndex = j;
                        return true;
                    }
                }

                // Resets to (Equipable, MaxSlotsPerPage), so the earlier page starts at its top
                // equipable slot. For example, cursor (Usable, page 1, 0) finds nothing on page 1,
                // then scans page 0 equipables 7..0 and usables 7..0 when 8 slots per page.
                itemIndex = m_inventory.MaxSlotsPerPage;
                itemType = ItemType.Equipable;
            }

            return false;
        }

        private void UpdateSlotContent(ItemType itemType, int pageIndex, int itemIndex, int slotIndex)
        {
            // The slot is shown before its fields are set, because Hide clears them.
            m_slots[slotIndex].Show();
            m_slots[slotIndex].Content = itemType;
            m_slots[slotIndex].ContentIndex = itemIndex;
            m_slots[slotIndex].ContentPage = pageIndex;

            // The item id and stack size come from the shop page entry in Buy mode and from the
            // inventory slot in Sell mode.
            int itemID = m_mode == UIItemShopMode.Buy
                ? m_itemShop.Pages[pageIndex].items[itemIndex].id
                : m_inventory.GetSlotID(itemType, pageIndex, itemIndex);

            int itemSize = m_mode == UIItemShopMode.Buy
                ? m_itemShop.Pages[pageIndex].items[itemIndex].stackSize
                : m_inventory.GetSlotStackSize(itemType, pageIndex, itemIndex);

            if (itemType == ItemType.Usable)
            {
                UsableItem usable = ItemDatabase.GetUsable(itemID);
                int actualGoldValue = usable.goldPrice;
                // The int cast truncates: a gold price of 25 with a factor of 0.5 shows as 12.
                // Sell prices also read the shop's SellValue, so a shop must be set in both modes.
                int adjustedGoldPrice = m_mode == UIItemShopMode.Buy
                    ? (int)(actualGoldValue * m_itemShop.BuyValue)
                    : (int)(actualGoldValue * m_itemShop.SellValue);

                m_slots[slotIndex].ContentID = usable.id;
                m_slots[slotIndex].SetIcon(usable.inventoryIcon);
                m_slots[slotIndex].SetStackSize(itemSize);
                m_slots[slotIndex].SetItemPrice(adjustedGoldPrice, ItemPriceType.Gold);
            }
            else
            {
                EquipableItem equipable = ItemDatabase.GetEquipable(itemID);
                int actualGoldValue = equipable.goldPrice;
                int adjustedGoldPrice = m_mode == UIItemShopMode.Buy
                    ? (int)(actualGoldValue * m_itemShop.BuyValue)
                    : (int)(actualGoldValue * m_itemShop.SellValue);

                m_slots[slotIndex].ContentID = equipable.id;
                m_slots[slotIndex].SetIcon(equipable.inventoryIcon);
                // SetStackSize stores 0 for equipables whatever size is passed.
                m_slots[slotIndex].SetStackSize(itemSize);
                m_slots[slotIndex].SetItemPrice(adjustedGoldPrice, ItemPriceType.Gold);
            }
        }

        // Called when the item was bought or when it was sold, it has the advantage of
        // doing an internal shift operation on all subsequent slots to keep them showing
        // the right content
        private void DestroySlotContent(int slotIndex)
        {
            // Removes the underlying entry from the shop in Buy mode or from the inventory in Sell
            // mode before the slots are rearranged.
            if (m_mode == UIItemShopMode.Buy)
            {
                 m_itemShop.DestroyItem(m_slots[slotIndex].Content, m_slots[slotIndex].ContentPage,
                    m_slots[slotIndex].ContentIndex);
            }
           else
            {
                m_inventory.DestroyInventoryItemInSlot(m_slots[slotIndex].Content, m_slots[slotIndex].ContentPage,
                    m_slots[slotIndex].ContentIndex);
            }

            // First slot and it's the only item left, we need to show the previous items then if anymore
            // are retained
            if (slotIndex == 0 && m_slots[slotIndex + 1].IsHidden)
            {
                // With nothing earlier left either, the slot is hidden and the list is empty.
                if (!InternalShowPreviousItems())
                {
                    m_slots[slotIndex].Hide();
                }
            }
            else
            {
                // Each slot copies its right neighbour. The last visible slot instead searches for
                // the item after its own old content. For example, slots 0..3 show A B C D and B
                // is bought: slot 1 takes C, slot 2 takes D, and slot 3 looks for the item after
                // D, or hides and stops if none exists.
                for (int i = slotIndex; i < m_slots.Length; i++)
                {
                    // The last slot or one that's not filled, get the next item and fill it
                    if (i + 1 >= m_slots.Length || m_slots[i + 1].IsHidden)
                    {
                        // At this point slot i still holds its old content, the last item on
                        // display, so its cursor marks where the search resumes.
                        ItemType itemType = m_slots[i].Content;
                        int itemIndex = m_slots[i].ContentIndex;
                        int pageIndex = m_slots[i].ContentPage;

                        if (m_mode == UIItemShopMode.Buy)
                        {
                            if (FindNextShopItem(ref pageIndex, ref itemIndex, ref itemType))
                            {
                                UpdateSlotContent(itemType, pageIndex, itemIndex, i);
                            }
                            else
                            {
                                m_slots[i].Hide();
                                break;
                            }
                        }
                        else
                        {
                            if (FindNextPlayerItem(ref pageIndex, ref itemIndex, ref itemType))
                            {
                                UpdateSlotContent(itemType, pageIndex, itemIndex, i);
                            }
                            else
                            {
                                m_slots[i].Hide();
                                break;
                            }
                        }
                    }
                    // Not the last slot copy the content of the next one
                    else
                    {
                        m_slots[i].Copy(m_slots[i + 1]);
                    }
                }
            }
        }

        // EVENT HANDLING

        private void HandleGoldValueChanged(int gold)
        {
            m_playerGoldText.text = gold.ToString();
        }

        private void HandleSlotClicked(UIItemShopSlot slot)
        {
            // Clicking the already selected slot, or passing null, does nothing.
            if (m_selectedSlot != slot && slot != null)
            {
                if (m_selectedSlot != null)
                {
                    DeselectCurrentSlot();
                }

                SelectSlot(slot);
            }
        }

        private void HandleTabClicked(UIItemShopTab tab)
        {
            // Only a real mode change reloads the list, starting again from the first item of the
            // new source.
            if (m_mode != tab.Mode)
            {
                m_mode = tab.Mode;

                if (m_itemShop != null)
                {
                    ClearAllSlots();
                    ShowNextItems();
                }

                m_transactionButton.GetComponentInChildren<Text>().text = m_mode.ToString();

                OnModeChanged();
            }
        }

        // INTERNAL METHODS

        private void SelectSlot(UIItemShopSlot slot)
        {
            m_selectedSlot = slot;
            slot.OnSelected();
            m_transactionButton.interactable = true;

            // The item id is read again from the current source for the slot's cursor, not from
            // the slot's stored ContentID.
            int itemID = m_mode == UIItemShopMode.Buy
                ? m_itemShop.Pages[slot.ContentPage].items[slot.ContentIndex].id
                : m_inventory.GetSlotID(slot.Content, slot.ContentPage, slot.ContentIndex);

            if (slot.Content == ItemType.Usable)
            {
                ShowItemProperties(ItemDatabase.GetUsable(itemID));
            }
            else
            {
                ShowItemProperties(ItemDatabase.GetEquipable(itemID));
            }
        }

        private void DeselectCurrentSlot()
        {
            // Requires a current selection; callers check for null first.
            m_selectedSlot.OnDeselected();
            m_selectedSlot = null;
            m_transactionButton.interactable = false;
            HideItemProperties();
        }

        private void ShowItemProperties(UsableItem item)
        {
            m_itemIconImage.gameObject.SetActive(true);
            m_itemNameText.gameObject.SetActive(true);
            m_itemDescriptionText.gameObject.SetActive(true);
            m_itemStatsText.gameObject.SetActive(true);
            // The level line shows only for usables that can require a level.
            m_itemLevelText.gameObject.SetActive(item.CanRequireLevel);

            m_itemIconImage.sprite = item.inventoryIcon;
            m_itemNameText.text = item.displayName;
            m_itemNameText.color = UITextUtils.GetItemNameColor(item);
            m_itemDescriptionText.text = item.description;
            m_itemStatsText.text = UITextUtils.RenderItemStats(item);
            m_itemLevelText.text = string.Format("Level {0}", item.requiredLevel);
            m_itemLevelText.color = UITextUtils.GetItemLevelColor(item);
        }

        private void ShowItemProperties(EquipableItem item)
        {
            m_itemIconImage.gameObject.SetActive(true);
            m_itemNameText.gameObject.SetActive(true);
            m_itemDescriptionText.gameObject.SetActive(true);
            m_itemStatsText.gameObject.SetActive(true);
            // Equipables always show the level line, followed by their tier.
            m_itemLevelText.gameObject.SetActive(true);

            // Sprites and colours
            m_itemIconImage.sprite = item.inventoryIcon;
            m_itemNameText.text = item.displayName;
            m_itemNameText.color = UITextUtils.GetItemNameColor(item);
            m_itemDescriptionText.text = item.description;
            m_itemStatsText.text = UITextUtils.RenderItemStats(item);
            m_itemLevelText.text = string.Format("Level {0}, {1}", item.requiredLevel, item.tier);
            m_itemLevelText.color = UITextUtils.GetItemLevelColor(item);
        }

        private void HideItemProperties()
        {
            m_itemIconImage.gameObject.SetActive(false);
            m_itemNameText.gameObject.SetActive(false);
            m_itemDescriptionText.gameObject.SetActive(false);
            m_itemStatsText.gameObject.SetActive(false);
            m_itemLevelText.gameObject.SetActive(false);
        }

        private void ClearAllSlots()
        {
            // Deselects first so that the details panel hides and the button locks before the slot
            // contents are wiped.
            if (m_selectedSlot != null)
            {
                DeselectCurrentSlot();
            }

            foreach (var slot in m_slots)
            {
                slot.Hide();
            }
        }

        private void OnModeChanged()
        {
            foreach (var tab in m_tabs)
            {
                // Each tab compares the mode with its own and shows its selected or normal sprite.
                tab.OnModeChanged(m_mode);
            }
        }

        // EVENTS

        private void RaiseClosedEvent()
        {
            // Copying the delegate first keeps a handler removed between the check and the call
            // from causing a null invocation.
            Action<UIItemShopScreen> handler = Closed;

            if (handler != null)
            {
                handler(this);
            }
        }

        private void Reset()
        {
            // Unity calls Reset in the editor when the component is added or reset; this sets the
            // inherited ID to its default.
            ID = "UIItemShopScreen";
        }
    }
}
