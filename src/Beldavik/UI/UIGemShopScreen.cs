/*
 * Drives a paged shop menu that shows the player's gem shop stock in a fixed row of slot views,
 * sells the selected item for gold or gems, and keeps the gold and gem labels current. Open pushes
 * this state only when saving is allowed, Google Play is connected and the player has a shop.
 * OnEnter then fills the first page and pauses time, and OnExit saves to cloud storage, unpauses
 * and runs an auto-save if a purchase flagged one. Paging and removal both go through
 * FindNextShopItem or FindPreviousShopItem and UpdateSlotContent, which copy shop entries into
 * slots by item index. m_selectedSlot is the single selection that MakeTransaction acts on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DarkTonic.MasterAudio;
using Beldavik.Saving;

namespace Beldavik.UI {
    public class UIGemShopScreen : MenuState {
        [Header("Parameters")]
        [SerializeField] private MenuStateMachine m_stateMachine;
        [SerializeField] private UIDialogBox m_dialogBox;

        [SerializeField] private Text m_playerGoldText;
        [SerializeField] private Text m_playerGemsText;
        [SerializeField] private Image m_itemIconImage;
        [SerializeField] private Text m_itemNameText;
        [SerializeField] private Text m_itemLevelText;
        [SerializeField] private Text m_itemDescriptionText;
        [SerializeField] private Text m_itemStatsText;
        [SerializeField] private Button m_goldExchangeButton;
        [SerializeField] private Button m_onlineShopButton;
        [SerializeField] private Button m_transactionButton;
        [SerializeField] private GameObject m_itemSlotTemplate;
        [SerializeField] private RectTransform m_itemSlotRoot;
        /// <summary>
        /// Number of slot views cloned once in Awake; it is the page size for paging.
        /// </summary>
        [SerializeField] private int m_numberOfSlots;
        /// <summary>
        /// Sound group name passed to MasterAudio after each successful purchase.
        /// </summary>
        [SerializeField] private string m_transactionSoundGroup;

        [Header("Transitions")]
        [SerializeField] private UnityEvent m_onShowGoldExchangeScreen;
        [SerializeField] private UnityEvent m_onShowIAPScreen;

        private Inventory m_inventory;
        /// <summary>
        /// Assigned in Open from the player's shop and null before then; OnEnter skips filling
        /// slots while it is null.
        /// </summary>
        private GemShop m_itemShop;
        /// <summary>
        /// The slot MakeTransaction sells from; null means nothing is selected and the transaction
        /// button is disabled.
        /// </summary>
        private UIGemShopSlot m_selectedSlot;
        private UIGemShopSlot[] m_slots;

        protected override void Awake() {
            base.Awake();

            // Cache references
            PlayerController playerController = PlayerController.GetInstance();
            // The inventory is cached once, both for gold checks and so the gold event can be
            // unsubscribed in OnDestroy.
            m_inventory = playerController.GetComponent<Inventory>();
            m_itemShop = null;
            m_selectedSlot = null;
            // Stays disabled until SelectSlot runs, so MakeTransaction is not reached from the
            // button without a selection.
            m_transactionButton.interactable = false;

            // Register callbacks
            CurrencyService.GemValueChanged += HandleGemValueChanged;
            m_inventory.GoldValueChanged += HandleGoldValueChanged;

            HideItemProperties();
            CreateItemSlots();
        }

        private void CreateItemSlots() {
            // The template is enabled while cloning so every clone starts active and runs its own
            // Awake. It is disabled afterwards so the template itself never shows in the row.
            m_itemSlotTemplate.SetActive(true);
            m_slots = new UIGemShopSlot[m_numberOfSlots];
            for (int i = 0; i < m_slots.Length; i++) {
                GameObject go = Instantiate(m_itemSlotTemplate);
                go.transform.SetParent(m_itemSlotRoot, false);
                go.transform.SetAsLastSibling();
                m_slots[i] = go.GetComponent<UIGemShopSlot>();
                // Index is the slot's position in m_slots, read back by MakeTransaction after the
                // selection is cleared.
                m_slots[i].Index = i;
                m_slots[i].Clicked += HandleSlotClicked;
                m_slots[i].Hide();
            }

            m_itemSlotTemplate.SetActive(false);
        }

        private void OnDestroy() {
            CurrencyService.GemValueChanged -= HandleGemValueChanged;

            if (m_inventory != null) {
                m_inventory.GoldValueChanged -= HandleGoldValueChanged;
            }

            foreach (UIGemShopSlot slot in m_slots) {
                slot.Clicked -= HandleSlotClicked;
            }
        }

        private void Update() {
            // A hotkey opens the shop while it is closed; all the gating happens in Open.
            if (!IsOpen && TeamUtility.IO.InputManager.GetButtonDown("GemShop")) {
                Open();
            }
        }

        public void Open() {
            // Three gates are checked in order: saving allowed, then Google Play connected, then a
            // shop present. Only the first two show a dialog on failure.
            if (SaveSystemUtils.CanGameBeSaved) {
                if (GooglePlayService.IsConnected) {
                    PlayerController playerController = PlayerController.GetInstance();
                    // If the player has no gem shop, nothing happens and no dialog is shown.
                    if (playerController.GemItemShop != null) {
                        m_itemShop = playerController.GemItemShop;
                        // The pool is refreshed before the state is pushed, so the first page
                        // built in OnEnter sees current stock.
                        m_itemShop.UpdateItemPool();
                        m_stateMachine.PushState(ID);
                    }
                }
                else {
                    m_dialogBox.Open("You are not connected to the Google Play service!", MenuStackFlags.HideAndDontUpdate, UIDialogBox.ButtonLayout.OK);
                }
            }
            else {
                m_dialogBox.Open("You can't do that right now!", MenuStackFlags.HideAndDontUpdate, UIDialogBox.ButtonLayout.OK);
            }
        }

        public void Close() {
            m_stateMachine.PopState();
        }

        public override void OnEnter() {
            base.OnEnter();
            // After this clear every slot is hidden, so ShowNextItems starts its search from item
            // 0 and shows the first page.
            ClearAllSlots();

            if (m_itemShop != null) {
                ShowNextItems();
            }

            m_playerGemsText.text = CurrencyService.Gems.ToString();
            m_playerGoldText.text = m_inventory.Gold.ToString();
            m_goldExchangeButton.gameObject.SetActive(CurrencyService.IsAvailable);
            // The parent object is toggled, so the whole container of the online shop button hides
            // when Google Play is disconnected.
            m_onlineShopButton.transform.parent.gameObject.SetActive(GooglePlayService.IsConnected);

            // Pairs with TimeManager.UnPause in OnExit.
            TimeManager.Pause();
        }

        public override void OnExit() {
            base.OnExit();

            // A cloud save runs on every exit; a local auto-save runs only when a purchase set the
            // flag.
            SaveSystem.CloudStorage.Save();
            TimeManager.UnPause();

            if (SaveSystem.IsAutoSaveRequired) {
                // The flag is cleared before AutoSave so the same request is not repeated on the
                // next exit.
                SaveSystem.IsAutoSaveRequired = false;
                SaveSystem.AutoSave();
            }
        }

        public void ShowGoldExchangeScreen() {
            m_onShowGoldExchangeScreen.Invoke();
        }

        public void ShowIAPScreen() {
            m_onShowIAPScreen.Invoke();
        }

        public void ShowNextItems() {
            InternalShowNextItems();
        }

        /// <summary>
        /// Advances one page. It starts after the item index held by the last visible slot and
        /// fills slots from 0 upward. Example with 3 slots showing items 2, 5 and 7, where only 8
        /// and 9 follow: slot 0 gets 8, slot 1 gets 9 and slot 2 stays hidden. If nothing follows
        /// 7, the page is left unchanged. Returns true when at least one slot was filled.
        /// </summary>
        private bool InternalShowNextItems() {
            int lastSlotIndex = -1;
            for (int i = m_slots.Length - 1; i >= 0; i--) {
                if (!m_slots[i].IsHidden) {
                    lastSlotIndex = i;
                    break;
                }
            }

            // When every slot is hidden the search starts at -1, meaning from item 0.
            int itemIndex = lastSlotIndex >= 0 ? m_slots[lastSlotIndex].ItemIndex : -1;
            int slotIndex = 0;

            bool alreadyCleared = false;
            bool foundNext = false;

            do {
                foundNext = FindNextShopItem(ref itemIndex);
                if (!foundNext) {
                    break;
                }

                // Slots are cleared only once a next item is found, so reaching the end keeps the
                // current page. Nothing is cleared when all slots were already hidden.
                if (lastSlotIndex >= 0 && !alreadyCleared) {
                    ClearAllSlots();
                    alreadyCleared = true;
                }

                UpdateSlotContent(itemIndex, slotIndex);
                slotIndex++;
            } while (slotIndex < m_slots.Length);

            return slotIndex != 0;
        }

        /// <summary>
        /// Scans forward from itemIndex + 1. It skips an entry when it is an equipable with the
        /// fists id or when its id is the empty id. On a match it writes that index back and
        /// returns true; otherwise itemIndex is untouched and it returns false.
        /// </summary>
        private bool FindNextShopItem(ref int itemIndex) {
            for (int i = itemIndex + 1; i < m_itemShop.Items.Count; i++) {
                ItemStack item = m_itemShop.GetItemStack(m_itemShop.Items[i]);
                if (item.itemType == ItemType.Equipable && item.id == ItemDatabase.FistsItemID || item.id == Inventory.EMPTY_ID) {
                    continue;
                }

                itemIndex = i;
                return true;
            }

            return false;
        }

        public void ShowPreviousItems() {
            InternalShowPreviousItems();
        }

        /// <summary>
        /// Goes back one page from the item in the first visible slot, filling from the last slot
        /// toward slot 0. Example with 4 slots, where the first slot holds item 6 and only items 5
        /// and 3 come before it: slot 3 gets 5, slot 2 gets 3, and slots 0 and 1 stay hidden.
        /// Returns false when no slot is visible or nothing earlier exists.
        /// </summary>
        private bool InternalShowPreviousItems() {
            int firstSlotIndex = -1;
            for (int i = 0; i < m_slots.Length; i++) {
                if (!m_slots[i].IsHidden) {
                    firstSlotIndex = i;
                    break;
                }
            }

            if (firstSlotIndex < 0) {
                return false;
            }

            int itemIndex = m_slots[firstSlotIndex].ItemIndex;
            int slotIndex = m_slots.Length - 1;

            bool alreadyCleared = false;
            bool foundPrevious = false;

            do {
                foundPrevious = FindPreviousShopItem(ref itemIndex);
                if (!foundPrevious) {
                    break;
                }

                if (!alreadyCleared) {
                    ClearAllSlots();
                    alreadyCleared = true;
                }

                UpdateSlotContent(itemIndex, slotIndex);
                slotIndex--;
            } while (slotIndex >= 0);

            // slotIndex has moved off the last slot only if at least one slot was filled.
            return slotIndex != m_slots.Length - 1;
        }

        private bool FindPreviousShopItem(ref int itemIndex) {
            for (int i = itemIndex - 1; i >= 0; i--) {
                ItemStack item = m_itemShop.GetItemStack(m_itemShop.Items[i]);
                if (item.itemType == ItemType.Equipable && item.id == ItemDatabase.FistsItemID || item.id == Inventory.EMPTY_ID) {
                    continue;
                }

                itemIndex = i;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the balance for the slot's price type first. It then tries to put the item into
        /// the inventory, and takes gold or gems only after that add succeeds. A successful sale
        /// flags an auto-save for OnExit and plays the sound.
        /// </summary>
        public void MakeTransaction() {
            if (m_selectedSlot == null) {
                return;
            }

            if (m_selectedSlot.PriceType == ItemPriceType.Gold && m_inventory.Gold < m_selectedSlot.ContentPrice) {
                m_dialogBox.Open("You don't have enough gold to buy this item.", UIDialogBox.ButtonLayout.OK);
                return;
            }

            if (m_selectedSlot.PriceType == ItemPriceType.Gems && CurrencyService.Gems < m_selectedSlot.ContentPrice) {
                m_dialogBox.Open("You don't have enough gems to buy this item.", UIDialogBox.ButtonLayout.OK);
                return;
            }

            // Captured now because DeselectCurrentSlot nulls m_selectedSlot before
            // DestroySlotContent needs the position.
            int slotIndex = m_selectedSlot.Index;
            if (m_selectedSlot.Content == ItemType.Usable) {
                // Only a return value of 0 from AddUsableItem is treated as success; any other
                // value shows the no-space dialog and charges nothing.
                if (m_inventory.AddUsableItem(m_selectedSlot.ContentID, 1) == 0) {
                    if (m_selectedSlot.PriceType == ItemPriceType.Gold) {
                        m_inventory.RemoveGold(m_selectedSlot.ContentPrice);
                    }
                    else {
                        CurrencyService.Gems -= m_selectedSlot.ContentPrice;
                    }

                    // For a stack above 1, one unit is removed from the shop's stack and the
                    // slot's count is lowered. Selling the last unit removes the whole slot entry
                    // instead.
                    if (m_selectedSlot.ContentStackSize > 1) {
                        m_itemShop.ChangeUsableItemStackSize(m_selectedSlot.ContentStackSize - 1, m_selectedSlot.ContentTier, m_selectedSlot.ContentIndex);
                        m_selectedSlot.SetStackSize(m_selectedSlot.ContentStackSize - 1);
                    }
                    else {
                        // The selection is cleared first, because DestroySlotContent shifts other
                        // items into this slot.
                        DeselectCurrentSlot();
                        DestroySlotContent(slotIndex);
                    }

                    SaveSystem.IsAutoSaveRequired = true;
                    MasterAudio.PlaySound(m_transactionSoundGroup);
                }
                else {
                    m_dialogBox.Open("You don't have enough free space in the inventory to buy this item.", UIDialogBox.ButtonLayout.OK);
                }
            }
            else {
                if (m_inventory.AddEquipableItem(m_selectedSlot.ContentID)) {
                    if (m_selectedSlot.PriceType == ItemPriceType.Gold) {
                        m_inventory.RemoveGold(m_selectedSlot.ContentPrice);
                    }
                    else {
                        CurrencyService.Gems -= m_selectedSlot.ContentPrice;
                    }

                    SaveSystem.IsAutoSaveRequired = true;
                    DeselectCurrentSlot();
                    DestroySlotContent(slotIndex);

                    MasterAudio.PlaySound(m_transactionSoundGroup);
                }
                else {
                    m_dialogBox.Open("You don't have enough free space in the inventory to buy this item.", UIDialogBox.ButtonLayout.OK);
                }
            }
        }

        /// <summary>
        /// Removes the slot's entry from the shop by tier and index, then repairs the page so the
        /// visible slots stay contiguous from the left.
        /// </summary>
        private void DestroySlotContent(int slotIndex) {
            m_itemShop.DestroyItem(m_slots[slotIndex].ContentTier, m_slots[slotIndex].ContentIndex);

            // When slot 0 holds the only item on the page, the previous page is shown instead. If
            // there is none, slot 0 is simply hidden.
            if (slotIndex == 0 && m_slots[slotIndex + 1].IsHidden) {
                if (!InternalShowPreviousItems()) {
                    m_slots[slotIndex].Hide();
                }

                return;
            }

            // Each slot copies its right neighbour. Where the neighbour is hidden or past the end,
            // slot i takes the next shop item after the item index it holds, or is hidden and the
            // loop stops. Example with 4 slots showing items 2, 4 and 5: selling item 4 from slot
            // 1 copies 5 into slot 1, then slot 2 searches after 5.
            for (int i = slotIndex; i < m_slots.Length; i++) {
                if (i + 1 >= m_slots.Length || m_slots[i + 1].IsHidden) {
                    int itemIndex = m_slots[i].ItemIndex;
                    if (FindNextShopItem(ref itemIndex)) {
                        UpdateSlotContent(itemIndex, i);
                    }
                    else {
                        m_slots[i].Hide();
                        break;
                    }
                    
                }
                else {
                    m_slots[i].Copy(m_slots[i + 1]);
                }
            }
        }

        /// <summary>
        /// Records the shop item index, tier and index on the slot, which selection, sale and
        /// paging read later. The price is the gem price when onlinePriceType is Gems and the gold
        /// price otherwise.
        /// </summary>
        private void UpdateSlotContent(int itemIndex, int slotIndex) {
            m_slots[slotIndex].Show();
            m_slots[slotIndex].ItemIndex = itemIndex;
            m_slots[slotIndex].ContentTier = m_itemShop.Items[itemIndex].tier;
            m_slots[slotIndex].ContentIndex = m_itemShop.Items[itemIndex].index;

            ItemStack item = m_itemShop.GetItemStack(m_itemShop.Items[itemIndex]);
            ItemType itemType = item.itemType;
            int id = item.id;
            int stackSize = item.stackSize;

            if (itemType == ItemType.Usable) {
                UsableItem usable = ItemDatabase.GetUsable(id);
                int price = usable.onlinePriceType == ItemPriceType.Gems ? usable.gemPrice : usable.goldPrice;
                // Content must be set before SetStackSize, because that method decides from
                // Content whether to show a count.
                m_slots[slotIndex].Content = ItemType.Usable;
                m_slots[slotIndex].ContentID = id;
                m_slots[slotIndex].SetIcon(usable.inventoryIcon);
                m_slots[slotIndex].SetStackSize(stackSize);
                m_slots[slotIndex].SetItemPrice(price, usable.onlinePriceType);
            }
            else {
                EquipableItem equipable = ItemDatabase.GetEquipable(id);
                int price = equipable.onlinePriceType == ItemPriceType.Gems ? equipable.gemPrice : equipable.goldPrice;
                m_slots[slotIndex].Content = ItemType.Equipable;
                m_slots[slotIndex].ContentID = id;
                m_slots[slotIndex].SetIcon(equipable.inventoryIcon);
                m_slots[slotIndex].SetStackSize(stackSize);
                m_slots[slotIndex].SetItemPrice(price, equipable.onlinePriceType);
            }
        }

        private void SelectSlot(UIGemShopSlot slot) {
            m_selectedSlot = slot;
            slot.OnSelected();
            m_transactionButton.interactable = true;

            // Item details are looked up through the slot's shop item index, not its cached
            // ContentID.
            ItemStack item = m_itemShop.GetItemStack(m_itemShop.Items[slot.ItemIndex]);
            if (slot.Content == ItemType.Usable) {
                ShowItemProperties(ItemDatabase.GetUsable(item.id));
            }
            else {
                ShowItemProperties(ItemDatabase.GetEquipable(item.id));
            }
        }

        private void DeselectCurrentSlot() {
            m_selectedSlot.OnDeselected();
            m_selectedSlot = null;
            m_transactionButton.interactable = false;
            HideItemProperties();
        }

        private void ShowItemProperties(UsableItem item) {
            m_itemIconImage.gameObject.SetActive(true);
            m_itemNameText.gameObject.SetActive(true);
            m_itemDescriptionText.gameObject.SetActive(true);
            m_itemStatsText.gameObject.SetActive(true);
            // The level line is shown only when the item can require a level, although its text is
            // still filled below.
            m_itemLevelText.gameObject.SetActive(item.CanRequireLevel);

            // Icon
            m_itemIconImage.sprite = item.inventoryIcon;

            // Name
            m_itemNameText.text = item.displayName;
            m_itemNameText.color = UITextUtils.GetItemNameColor(item);

            // Description
            m_itemDescriptionText.text = item.description;

            // Level
            m_itemLevelText.text = string.Format("Level {0}", item.requiredLevel);
            m_itemLevelText.color = UITextUtils.GetItemLevelColor(item);

            // Stats
            m_itemStatsText.text = UITextUtils.RenderItemStats(item);
        }

        private void ShowItemProperties(EquipableItem item) {
            m_itemIconImage.gameObject.SetActive(true);
            m_itemNameText.gameObject.SetActive(true);
            m_itemDescriptionText.gameObject.SetActive(true);
            m_itemStatsText.gameObject.SetActive(true);
            m_itemLevelText.gameObject.SetActive(true);

            // Icon
            m_itemIconImage.sprite = item.inventoryIcon;

            // Name
            m_itemNameText.text = item.displayName;
            m_itemNameText.color = UITextUtils.GetItemNameColor(item);

            // Description
            m_itemDescriptionText.text = item.description;

            // Level
            m_itemLevelText.text = string.Format("Level {0}, {1}", item.requiredLevel, item.tier);
            m_itemLevelText.color = UITextUtils.GetItemLevelColor(item);

            // Stats
            m_itemStatsText.text = UITextUtils.RenderItemStats(item);
        }

        private void HideItemProperties() {
            m_itemIconImage.gameObject.SetActive(false);
            m_itemNameText.gameObject.SetActive(false);
            m_itemDescriptionText.gameObject.SetActive(false);
            m_itemStatsText.gameObject.SetActive(false);
            m_itemLevelText.gameObject.SetActive(false);
        }

        private void ClearAllSlots() {
            // Deselecting first hides the property panel and disables the transaction button
            // before the slots go blank.
            if (m_selectedSlot != null) {
                DeselectCurrentSlot();
            }

            foreach (UIGemShopSlot slot in m_slots) {
                slot.Hide();
            }
        }

        private void HandleGoldValueChanged(int gold) {
            // These handlers can fire from the currency events whether or not this menu is open,
            // so a null or destroyed label is skipped.
            if (m_playerGoldText != null) {
                m_playerGoldText.text = gold.ToString();
            }
        }

        private void HandleGemValueChanged(int gems) {
            if (m_playerGemsText != null) {
                m_playerGemsText.text = gems.ToString();
            }
        }

        private void HandleSlotClicked(UIGemShopSlot slot) {
            // Clicking the already selected slot does nothing, and a null slot is ignored.
            if (m_selectedSlot != slot && slot != null) {
                if (m_selectedSlot != null) {
                    DeselectCurrentSlot();
                }

                SelectSlot(slot);
            }
        }

        /// <summary>
        /// Editor default for the state ID that Open pushes onto the state machine.
        /// </summary>
        private void Reset() {
            ID = "UIGlobalItemShopScreen";
        }
    }
}
