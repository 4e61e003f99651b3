/*
 * Shows one entry of the shop list and stores a cursor (type, page, index) into the shop or the
 * inventory, together with the item's id, price and stack size. The setters copy the icon, price
 * and stack onto the slot's UI elements as well as storing them. Hide deactivates the slot and
 * resets the cursor to -1, while Show only reactivates it, so callers set the content after Show.
 * Copy lets the screen shift contents between neighbouring slots. OnPointerDown takes
 * BaseEventData and does not implement a pointer interface, so it fires only when wired up as an
 * event listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Beldavik.UI
{
    public class UIItemShopSlot : MonoBehaviour
    {
        [SerializeField] private RectTransform m_root = null;
        [SerializeField] private Image m_selectedOverlay = null;
        [SerializeField] private Image m_itemIcon = null;
        [SerializeField] private Image m_goldPriceIcon = null;
        [SerializeField] private Image m_gemsPriceIcon = null;
        [SerializeField] private Text m_itemPrice = null;
        [SerializeField] private Text m_itemStackSize = null;

        public event Action<UIItemShopSlot> Clicked;

        // PUBLIC PROPERTIES

        public Sprite ShopSlotIcon
        {
            get; private set;
        }

        public ItemType Content
        {
            get; set;
        }

        public ItemPriceType PriceType
        {
            get; private set;
        }

        public int ContentID
        {
            get; set;
        }

        public int ContentIndex
        {
            get; set;
        }

        public int ContentPage
        {
            get; set;
        }

        public int ContentPrice
        {
            get; private set;
        }

        public int ContentStackSize
        {
            get; private set;
        }

        public int Index
        {
            get; set;
        }

        public bool IsHidden
        {
            get; private set;
        }

        // MONOBEHAVIOUR METHODS

        private void Awake()
        {
            // IsHidden is set to false first so that the guard in Hide passes and the slot is
            // actually deactivated and reset.
            IsHidden = false;
            OnDeselected();
            Hide();
        }

        // PUBLIC METHODS

        public void SetIcon(Sprite icon)
        {
            m_itemIcon.sprite = icon;
            ShopSlotIcon = icon;
        }

        public void SetItemPrice(int price, ItemPriceType priceType)
        {
            PriceType = priceType;
            ContentPrice = price;
            m_itemPrice.text = price.ToString();
            m_goldPriceIcon.gameObject.SetActive(priceType == ItemPriceType.Gold);
            m_gemsPriceIcon.gameObject.SetActive(priceType == ItemPriceType.Gems);
        }

        public void SetStackSize(int size)
        {
            if (Content == ItemType.Usable)
            {
                // A usable with a size of 0 or less only hides the label and keeps its previous
                // ContentStackSize.
                if (size > 0)
                {
                    ContentStackSize = size;
                    m_itemStackSize.gameObject.SetActive(true);
                    m_itemStackSize.text = "x" + size;
                }
                else
                {
                    m_itemStackSize.gameObject.SetActive(false);
                }
            }
            else
            {
                // Equipables never stack, so their stored size is always 0.
                ContentStackSize = 0;
                m_itemStackSize.gameObject.SetActive(false);
            }
        }

        public void OnSelected()
        {
            m_selectedOverlay.gameObject.SetActive(true);
            // The overlay is moved under the icon and centred on it.
            m_selectedOverlay.rectTransform.SetParent(m_itemIcon.rectTransform, false);
            m_selectedOverlay.rectTransform.anchoredPosition = Vector2.zero;
        }

        public void OnDeselected()
        {
            m_selectedOverlay.gameObject.SetActive(false);
        }

        public void Show()
        {
            if (IsHidden)
            {
                m_root.gameObject.SetActive(true);
                IsHidden = false;
            }
        }

        public void Hide()
        {
            if (!IsHidden)
            {
                m_root.gameObject.SetActive(false);
                // The price, price type and stack size are left as they were; only the cursor, id,
                // icon and type are reset.
                ShopSlotIcon = null;
                Content = ItemType.Usable;
                ContentID = -1;
                ContentIndex = -1;
                ContentPage = -1;
                IsHidden = true;
            }
        }

        public void Copy(UIItemShopSlot slot)
        {
            Content = slot.Content;
            ContentID = slot.ContentID;
            ContentIndex = slot.ContentIndex;
            ContentPage = slot.ContentPage;
            SetIcon(slot.ShopSlotIcon);
            SetItemPrice(slot.ContentPrice, slot.PriceType);
            // Called after Content has been copied, because SetStackSize decides between the
            // usable and equipable cases from Content.
            SetStackSize(slot.ContentStackSize);
        }

        public void OnPointerDown(BaseEventData eventData)
        {
            // The delegate is copied before the null check, as in the screen's own event raising.
            var handler = Clicked;

            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
