/*
 * One cell of the gem shop row. It shows an item icon, a price with a gold or gem marker, a stack
 * count and a selection overlay. It also carries the shop identifiers (ContentID, ContentTier,
 * ContentIndex, ItemIndex) that UIGemShopScreen reads when selling or refilling. Show and Hide
 * only act when IsHidden actually changes, and Hide resets those identifiers to -1. Copy lets the
 * screen shift contents left after a sale.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Beldavik.UI {
    public class UIGemShopSlot : MonoBehaviour {
        /// <summary>
        /// Raised from OnPointerDown with this slot as the argument.
        /// </summary>
        public event UnityAction<UIGemShopSlot> Clicked;

        [SerializeField] private RectTransform m_root;
        [SerializeField] private Image m_selectedOverlay;
        [SerializeField] private Image m_itemIcon;
        [SerializeField] private Image m_goldPriceIcon;
        [SerializeField] private Image m_gemsPriceIcon;
        [SerializeField] private Text m_itemPrice;
        [SerializeField] private Text m_itemStackSize;

        /// <summary>
        /// The icon is kept so Copy can reapply it to another slot.
        /// </summary>
        public Sprite ShopSlotIcon { get; private set; }
        public ItemType Content { get; set; }
        public ItemPriceType PriceType { get; private set; }
        public int ContentID { get; set; }
        public int ContentTier { get; set; }
        public int ContentIndex { get; set; }
        public int ItemIndex { get; set; }
        public int ContentPrice { get; private set; }
        public int ContentStackSize { get; private set; }
        public int Index { get; set; }
        public bool IsHidden { get; private set; }

        private void Awake() {
            // IsHidden is forced false first so that Hide's guard passes and the slot really
            // deactivates and resets its identifiers.
            IsHidden = false;
            OnDeselected();
            Hide();
        }

        public void SetIcon(Sprite icon) {
            m_itemIcon.sprite = icon;
            ShopSlotIcon = icon;
        }

        public void SetItemPrice(int price, ItemPriceType priceType) {
            PriceType = priceType;
            ContentPrice = price;
            m_itemPrice.text = price.ToString();
            m_goldPriceIcon.gameObject.SetActive(priceType == ItemPriceType.Gold);
            m_gemsPriceIcon.gameObject.SetActive(priceType == ItemPriceType.Gems);
        }

        public void SetStackSize(int size) {
            // Only usables show a count. A usable with size 0 or less hides the label but keeps
            // its previous ContentStackSize; an equipable always gets 0.
            if (Content == ItemType.Usable) {
                if (size > 0) {
                    ContentStackSize = size;
                    m_itemStackSize.gameObject.SetActive(true);
                    m_itemStackSize.text = "x" + size;
                }
                else {
                    m_itemStackSize.gameObject.SetActive(false);
                }
            }
            else {
                ContentStackSize = 0;
                m_itemStackSize.gameObject.SetActive(false);
            }
        }

        public void OnSelected() {
            m_selectedOverlay.gameObject.SetActive(true);
            // The overlay is moved under the icon and centred on it, so it always sits over this
            // slot's icon.
            m_selectedOverlay.rectTransform.SetParent(m_itemIcon.rectTransform, false);
            m_selectedOverlay.rectTransform.anchoredPosition = Vector2.zero;
        }

        public void OnDeselected() {
            m_selectedOverlay.gameObject.SetActive(false);
        }

        public void Show() {
            if (IsHidden) {
                m_root.gameObject.SetActive(true);
                IsHidden = false;
            }
        }

        public void Hide() {
            if (!IsHidden) {
                m_root.gameObject.SetActive(false);

                ShopSlotIcon = null;
                Content = ItemType.Usable;
                ContentID = -1;
                ContentIndex = -1;
                ContentTier = -1;
                ItemIndex = -1;

                IsHidden = true;
            }
        }

        /// <summary>
        /// Copies identity first, because SetStackSize below branches on Content. It does not
        /// change visibility, so the target keeps its current shown state.
        /// </summary>
        public void Copy(UIGemShopSlot slot) {
            Content = slot.Content;
            ContentID = slot.ContentID;
            ContentIndex = slot.ContentIndex;
            ContentTier = slot.ContentTier;
            ItemIndex = slot.ItemIndex;

            SetIcon(slot.ShopSlotIcon);
            SetItemPrice(slot.ContentPrice, slot.PriceType);
            SetStackSize(slot.ContentStackSize);
        }

        /// <summary>
        /// Takes BaseEventData and is not an IPointerDownHandler method, so it runs only when
        /// invoked from outside.
        /// </summary>
        public void OnPointerDown(BaseEventData eventData) {
            if (Clicked != null) {
                Clicked.Invoke(this);
            }
        }
    }
}
