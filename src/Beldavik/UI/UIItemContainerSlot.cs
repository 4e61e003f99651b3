/*
 * Drives one visual slot in an item grid, holding which item it stands for (type, ID, index, page,
 * stack size) alongside the icon and stack text it displays. After Awake a slot is deselected and
 * hidden. Hide clears the content fields, Show only reactivates the root, and Copy mirrors another
 * slot's content and visuals. Pointer presses are forwarded to Clicked subscribers with the slot
 * itself as argument.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Beldavik.UI
{
    public class UIItemContainerSlot : MonoBehaviour
    {
        [SerializeField]
        private RectTransform m_root;
        [SerializeField]
        private Image m_selectedOverlay;
        [SerializeField]
        private Image m_itemIcon;
        [SerializeField]
        private Text m_itemStackSize;
        private Inventory m_inventory;
        
        public Sprite ShopSlotIcon { get; private set; }
        public ItemType Content { get; set; }
        public int ContentID { get; set; }
        public int ContentIndex { get; set; }
        public int ContentPage { get; set; }
        public int ContentStackSize { get; private set; }
        public int Index { get; set; }
        public bool IsHidden { get; private set; }

        public event Action<UIItemContainerSlot> Clicked;

        private void Awake() {
            // Set to false first so the Hide call below passes its guard and resets the content
            // fields.
            this.IsHidden = false;
            // Looks up the player's Inventory once so SetStackSize can read its DoubleGold flag.
            this.m_inventory = PlayerController.GetGameObject().GetComponent<Inventory>();

            this.OnDeselected();
            this.Hide();
        }

        public void SetIcon(Sprite icon) {
            this.m_itemIcon.sprite = icon;
            this.ShopSlotIcon = icon;
        }

        public void SetStackSize(int size) {
            // Only usable items show a count; any other type stores 0 and hides the label.
            if (this.Content == ItemType.Usable) {
                if (size > 0) {
                    this.ContentStackSize = size;
                    this.m_itemStackSize.gameObject.SetActive(true);
                    if (this.m_inventory.DoubleGold == true) {
                        // Only the displayed number is doubled; ContentStackSize keeps the
                        // undoubled value, e.g. 3 is stored as 3 and shown as x6.
                        size = size * 2;
                    }
                    this.m_itemStackSize.text = "x" + size;
                } else {
                    // With zero or a negative size the label hides, but ContentStackSize keeps its
                    // previous value.
                    this.m_itemStackSize.gameObject.SetActive(false);
                }
            } else {
                this.ContentStackSize = 0;
                this.m_itemStackSize.gameObject.SetActive(false);
            }
        }

        public void OnSelected() {
            this.m_selectedOverlay.gameObject.SetActive(true);
            // Reparents the overlay under the icon and centres it on the icon's anchor.
            this.m_selectedOverlay.rectTransform.SetParent(this.m_itemIcon.rectTransform, false);
            this.m_selectedOverlay.rectTransform.anchoredPosition = Vector2.zero;
        }

        public void OnDeselected() {
            this.m_selectedOverlay.gameObject.SetActive(false);
        }

        public void Show() {
            if (this.IsHidden == true) {
                this.m_root.gameObject.SetActive(true);
                this.IsHidden = false;
            }
        }

        public void Hide() {
            // Repeated Hide calls do nothing, so content is reset only on the change to hidden.
            if (this.IsHidden == false) {
                this.m_root.gameObject.SetActive(false);
                this.ShopSlotIcon = null;
                this.Content = ItemType.Usable;
                this.ContentID = -1;
                this.ContentIndex = -1;
                this.ContentPage = -1;
                this.IsHidden = true;
            }
        }

        public void Copy(UIItemContainerSlot slot) {
            this.Content = slot.Content;
            this.ContentID = slot.ContentID;
            this.ContentIndex = slot.ContentIndex;
            this.ContentPage = slot.ContentPage;
            this.SetIcon(slot.ShopSlotIcon);
            // Must follow the Content copy, because SetStackSize decides visibility from this
            // slot's Content.
            this.SetStackSize(slot.ContentStackSize);
        }

		public void OnPointerDown (BaseEventData eventData) {
            if (this.Clicked != null) {
                this.Clicked(this);
            }
		}
	}
}
