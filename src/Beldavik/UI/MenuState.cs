/*
 * Base for one screen of a stacked menu: the stack driver sets the hierarchy flags through
 * OnShow/OnHide and OnFocusEnter/OnFocusExit, while the screen itself may clear its own self
 * flags. The root panel is active only while both visibility flags are true. The optional canvas
 * group is interactable only while both focus flags are true, and each setter reapplies this at
 * once.
 */
using UnityEngine;

namespace Beldavik.UI {

    /// <summary>
    /// How a pushed state treats the states below it; DrawOnly is zero, so a serialized field left
    /// unset uses it.
    /// </summary>
    public enum MenuStackFlags {
        DrawOnly = 0,
        Blocked,
        HideAndDontUpdate
    }

    public abstract class MenuState : MonoBehaviour {
        [Header("General")]
		[SerializeField]
        private string m_id;
        [SerializeField]
        private MenuStackFlags m_stackFlags;
        [SerializeField]
        private GameObject m_rootPanel;
        [SerializeField]
        private CanvasGroup m_canvasGroup;
        [SerializeField]
        [Header("Navigation")]
        private GameObject m_firstSelected;

        /// <summary>
        /// Hierarchy flags belong to the stack driver and self flags to the screen; since each
        /// result needs both, neither side can override the other.
        /// </summary>
        private bool m_visibleInHierarchy;
        private bool m_visibleSelf;
        private bool m_hasFocusInHierarchy;
        private bool m_hasFocusSelf;

        public bool IsOpen { get; protected set; }
        public string ID {
            get { return m_id; }
            protected set { m_id = value; }
        }

        public bool VisibleInHierarchy {
            get {
                return m_visibleInHierarchy;
            }
            protected set {
                m_visibleInHierarchy = value;
                UpdateVisibility();
            }
        }

        public bool VisibleSelf {
            get { return m_visibleSelf; }
            set {
                m_visibleSelf = value;
                UpdateVisibility();
            }
        }

        public bool HasFocusInHierarchy {
            get { return m_hasFocusInHierarchy; }
            protected set {
                m_hasFocusInHierarchy = value;
                UpdateCanvasGroupState();
            }
        }

        public bool HasFocusSelf {
            get { return m_hasFocusSelf; }
            set {
                m_hasFocusSelf = value;
                UpdateCanvasGroupState();
            }
        }

        public MenuStackFlags StackFlags {
            get { return m_stackFlags; }
            protected set { m_stackFlags = value; }
        }

        protected GameObject FirstSelected {
            get { return m_firstSelected; }
        }

        /// <summary>
        /// The screen starts hidden and unfocused because the hierarchy flags are false, with the
        /// self flags true so that showing and focusing later needs only the driver's calls; the
        /// fields are written directly, so each update below runs once.
        /// </summary>
        protected virtual void Awake() {
            m_visibleInHierarchy = false;
            m_visibleSelf = true;
            m_hasFocusInHierarchy = false;
            m_hasFocusSelf = true;

            UpdateVisibility();
            UpdateCanvasGroupState();
        }

        /// <summary>
        /// Shows the panel but does not give focus; the driver calls OnFocusEnter separately.
        /// </summary>
        public virtual void OnEnter() {
            OnShow();
            IsOpen = true;
        }

        public virtual void OnExit() {
            OnHide();
            IsOpen = false;
        }

        public virtual void OnFocusEnter() {
            HasFocusInHierarchy = true;
        }

        public virtual void OnFocusExit() {
            HasFocusInHierarchy = false;
        }

        public virtual void OnShow() {
            VisibleInHierarchy = true;
        }

        public virtual void OnHide() {
            VisibleInHierarchy = false;
        }

        public virtual void OnUpdate() {
        }

        /// <summary>
        /// A null canvas group is allowed, and focus then has no visible effect.
        /// </summary>
        private void UpdateCanvasGroupState() {
            if(m_canvasGroup != null) {
                m_canvasGroup.interactable = HasFocusInHierarchy && HasFocusSelf;
            }
        }

        private void UpdateVisibility() {
            m_rootPanel.SetActive(VisibleInHierarchy && VisibleSelf);
        }
    }

}
