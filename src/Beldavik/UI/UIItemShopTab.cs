using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using System.Collections.Generic;

namespace Beldavik.UI
{
    /// <summary>
    /// Represents a Buy or a Sell tab in a discrete UI screen.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class UIItemShopTab : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private Sprite m_normal = null;
        [SerializeField] private Sprite m_selected = null;
        [SerializeField] private UIItemShopMode m_mode = UIItemShopMode.Buy;

        private List<CanvasGroup> m_canvasGroupCache = null;
        private Image m_image = null;
        /// <summary>
        /// Computed in Awake and refreshed by OnCanvasGroupChanged. Unity sends that
        /// message when a parent CanvasGroup changes.
        /// </summary>
        private bool m_groupAllowInteraction = false;

        public event Action<UIItemShopTab> Clicked;

        public UIItemShopMode Mode
        {
            get { return m_mode; }
        }

        // MONOBEHAVIOUR METHODS

        private void Awake()
        {
            m_image = GetComponent<Image>();
            // Every tab starts with its selected sprite until the screen reports the current mode.
            m_image.overrideSprite = m_selected;
            OnCanvasGroupChanged();
        }

        // PUBLIC METHODS

        public void OnModeChanged(UIItemShopMode mode)
        {
            if (mode == m_mode)
            {
                m_image.overrideSprite = m_selected;
            }
            else
            {
                m_image.overrideSprite = m_normal;
            }
        }

        // IPOINTERDOWNHANDLER

        public void OnPointerDown(PointerEventData eventData)
        {
            if (m_groupAllowInteraction)
            {
                var handler = Clicked;

                if (handler != null)
                {
                    handler(this);
                }
            }
        }

        private void OnCanvasGroupChanged()
        {
            if (m_canvasGroupCache == null)
            {
                m_canvasGroupCache = new List<CanvasGroup>();
            }

            m_canvasGroupCache.Clear();
            m_groupAllowInteraction = true;

            // Travel up the hierarchy building a list of CanvasGroup anf finding out if there
            // are any groups that are not interactive
            for (Transform t = transform; t != null; t = t.parent)
            {
                t.GetComponents<CanvasGroup>(m_canvasGroupCache);
                bool stopEarly = false;

                for (int i = 0; i < m_canvasGroupCache.Count; ++i)
                {
                    if (!m_canvasGroupCache[i].interactable)
                    {
                        m_groupAllowInteraction = false;
                        stopEarly = true;
                    }

                    if (m_canvasGroupCache[i].ignoreParentGroups)
                    {
                        stopEarly = true;
                    }
                }

                if (stopEarly)
                {
                    break;
                }
            }
        }
    }
}
