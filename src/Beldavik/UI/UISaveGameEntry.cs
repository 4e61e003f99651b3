/*
 * One row in the save-game list: it shows either a save's title and timestamp or an empty-slot
 * text, swaps its background sprite between selected, filled and empty states, and raises Clicked
 * when the pointer clicks it. A pool recycles the row by activating and deactivating its
 * GameObject, and clicks are ignored whenever an enclosing CanvasGroup blocks interaction.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using Beldavik.Saving;

using DarkTonic.MasterAudio;

namespace Beldavik.UI {

    public class UISaveGameEntry : MonoBehaviour, IPointerClickHandler, IPoolable<UISaveGameEntry> {

        /// <summary>
        /// Custom DateTime format: full weekday name, abbreviated month, day, four-digit year, then
        /// 12-hour time with seconds and the AM/PM designator.
        /// </summary>
        private const string DATE_TIME_FORMAT = "dddd, MMM dd, yyyy h:mm:ss tt";

        [SerializeField] private Text m_content = null;
        [SerializeField] private Image m_background = null;
        [SerializeField] private Sprite m_normalSprite = null;
        [SerializeField] private Sprite m_altNormalSprite = null;
        [SerializeField] private Sprite m_selectedSprite = null;
        [SerializeField] private string m_emptySlotText = null;
        [SerializeField] private string m_soundGroup = null;

        private List<CanvasGroup> m_canvasGroupCache;

        private ISaveGame m_saveGame;

        private bool m_isSelected;
        private bool m_groupAllowInteraction;

        public event UnityAction<UISaveGameEntry> Expired;
        public event UnityAction<UISaveGameEntry> Clicked;

        /// <summary>
        /// Set by the owning menu to the save's index in the save manager; nothing in this class
        /// reads it.
        /// </summary>
        public int ID { get; set; }
        
        public ISaveGame SaveGame {
            get { return m_saveGame; }
        }

        public bool IsEmpty {
            get { return m_saveGame == null; }
        }

        /// <summary>
        /// A null save turns the row into an empty slot; either way the background is refreshed,
        /// because the choice of normal sprite depends on whether a save is present.
        /// </summary>
        public virtual void SetSaveGame(ISaveGame saveGame) {
            if (saveGame != null) {
                m_saveGame = saveGame;
                m_content.text = string.Format("{0} - {1}", saveGame.Title, saveGame.Timestamp.ToString(DATE_TIME_FORMAT));
            }
            else {
                m_saveGame = null;
                m_content.text = m_emptySlotText;
            }
            UpdateBackgroundSprite();
        }

        public void OnSelected() {
            m_isSelected = true;
            UpdateBackgroundSprite();
        }

        public void OnDeselected() {
            m_isSelected = false;
            UpdateBackgroundSprite();
        }

        public void OnPointerClick(PointerEventData eventData) {
            if (m_groupAllowInteraction) {
                MasterAudio.PlaySound(m_soundGroup);
                if (Clicked != null)
                    Clicked(this);
            }
        }

        public void OnPooledInstanceCreated() {
            // Nothing to do here.
        }

        public void OnPooledInstanceRestored() {
            gameObject.SetActive(true);
        }

        public void OnPooledInstanceFreed() {
            gameObject.SetActive(false);
        }

        private void Awake() {
            m_isSelected = false;
            m_groupAllowInteraction = true;
            UpdateBackgroundSprite();
        }

        /// <summary>
        /// Selection takes priority; otherwise filled rows use the normal sprite and empty slots
        /// the alternate one. overrideSprite leaves the Image's own sprite untouched.
        /// </summary>
        private void UpdateBackgroundSprite() {
            if (m_isSelected)
                m_background.overrideSprite = m_selectedSprite;
            else
                m_background.overrideSprite = (m_saveGame != null) ? (m_normalSprite) : (m_altNormalSprite);
        }

        /// <summary>
        /// Unity calls this when a CanvasGroup on this object or a parent changes. It walks up the
        /// hierarchy: any non-interactable group blocks clicks, and a group with ignoreParentGroups
        /// stops the walk at its level. All groups on one object are checked before stopping, so a
        /// blocking group beside an ignoreParentGroups group still disables interaction.
        /// </summary>
        private void OnCanvasGroupChanged() {
            if (m_canvasGroupCache == null)
                m_canvasGroupCache = new List<CanvasGroup>();

            m_canvasGroupCache.Clear();
            m_groupAllowInteraction = true;

            var parentTransform = transform;
            while (parentTransform != null) {
                // Fills the reused list with this level's groups instead of allocating a new list
                // per level.
                parentTransform.gameObject.GetComponents(m_canvasGroupCache);

                var exitLoop = false;
                for (int i = 0; i < m_canvasGroupCache.Count; i++) {
                    if (!m_canvasGroupCache[i].interactable) {
                        m_groupAllowInteraction = false;
                        exitLoop = true;
                    }

                    if (m_canvasGroupCache[i].ignoreParentGroups)
                        exitLoop = true;
                }

                if (exitLoop)
                    break;

                parentTransform = parentTransform.parent;
            }
        }

    }

}
