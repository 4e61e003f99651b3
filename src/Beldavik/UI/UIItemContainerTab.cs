/*
 * A tab button for an item container mode. OnModeChanged shows the selected sprite when the given
 * mode matches this tab's mode and the normal sprite otherwise. A pointer press raises Clicked
 * only while the enclosing CanvasGroups allow interaction, a flag recomputed in Awake and whenever
 * Unity reports a CanvasGroup change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

namespace Beldavik.UI {
    [RequireComponent(typeof(Image))]
    public class UIItemContainerTab : MonoBehaviour, IPointerDownHandler {
        public event Action<UIItemContainerTab> Clicked;

        [SerializeField]
        private Sprite m_normal;
        [SerializeField]
        private Sprite m_selected;
        [SerializeField]
        private ItemContainerMode m_mode;

        /// <summary>
        /// Reused across calls so walking the hierarchy does not allocate a new list each time.
        /// </summary>
        private List<CanvasGroup> m_canvasGroupCache;
        private Image m_image;
        private bool m_groupAllowInteraction;

        public ItemContainerMode Mode {
            get { return m_mode; }
        }

        private void Awake() {
            m_image = GetComponent<Image>();
            // Starts as selected until OnModeChanged sets the real sprite; whether taps are allowed
            // is computed here and again whenever OnCanvasGroupChanged runs.
            m_image.overrideSprite = m_selected;
            OnCanvasGroupChanged();
        }

        public void OnModeChanged(ItemContainerMode mode) {
            if (mode == m_mode) {
                m_image.overrideSprite = m_selected;
            }
            else {
                m_image.overrideSprite = m_normal;
            }
        }

        public void OnPointerDown(PointerEventData eventData) {
            // Presses are swallowed while a CanvasGroup above this tab is non-interactable.
            if (m_groupAllowInteraction && Clicked != null) {
                Clicked.Invoke(this);
            }
        }

        /// <summary>
        /// Walks from this transform up through its parents. Any non-interactable group clears the
        /// flag and ends the walk. A group with ignoreParentGroups ends the walk after its own
        /// level, so groups above it are not consulted.
        /// </summary>
        private void OnCanvasGroupChanged() {
            if (m_canvasGroupCache == null) {
                m_canvasGroupCache = new List<CanvasGroup>();
            }

            m_canvasGroupCache.Clear();
            m_groupAllowInteraction = true;

            for (Transform it = transform; it != null; it = it.parent) {
                it.GetComponents(m_canvasGroupCache);

                bool shouldQuit = false;
                for (int i = 0; i < m_canvasGroupCache.Count; i++) {
                    if (!m_canvasGroupCache[i].interactable) {
                        m_groupAllowInteraction = false;
                        shouldQuit = true;
                    }

                    if (m_canvasGroupCache[i].ignoreParentGroups) {
                        shouldQuit = true;
                    }
                }

                if (shouldQuit) {
                    break;
                }
            }
        }
    }
}
