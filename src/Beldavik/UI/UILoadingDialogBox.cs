/*
 * Loading box state that pushes itself onto the menu state machine with a message and spins an
 * icon while open. m_isOpen changes only in OnEnter and OnExit, so Open and Close rely on the
 * state machine calling those to avoid pushing or popping twice.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    public class UILoadingDialogBox : MenuState
    {
        #region Public Methods
        public void Open(string message)
        {
            if (!m_isOpen)
            {
                m_stateMachine.PushState(ID);
            }
            // Called while already open, Open only replaces the message.
            m_content.text = message;
        }

        public void Close()
        {
            if (m_isOpen)
            {
                m_stateMachine.PopState();
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            m_isOpen = true;
            // The icon's rotation restarts from zero each time the box opens.
            m_loadingIcon.transform.localEulerAngles = Vector3.zero;
        }

        public override void OnExit()
        {
            base.OnExit();
            m_isOpen = false;
        }
        #endregion

        #region Unity Methods
        private void Start()
        {
            m_isOpen = false;
        }

        private void Update()
        {
            if (m_isOpen)
            {
                Vector3 angles = m_loadingIcon.transform.localEulerAngles;
                // Unscaled time keeps the icon turning while the game is paused; at 180 degrees
                // per second a 0.5 s frame turns it 90 degrees.
                angles += Vector3.forward * m_iconSpinSpeed * Time.unscaledDeltaTime;
                // The modulo keeps z within one turn so the angle does not grow without bound.
                angles.z %= 360f;
                m_loadingIcon.transform.localEulerAngles = angles;
            }
        }
        #endregion

        #region Editor Methods
        private void Reset()
        {
            ID = "UILoadingDialogBox";
        }
        #endregion

        #region Inspector Methods
        [Header("Parameters")]
        [SerializeField] private MenuStateMachine   m_stateMachine      = null;
        [SerializeField] private Text               m_content           = null;
        [SerializeField] private Image              m_loadingIcon       = null;
        [SerializeField] private float              m_iconSpinSpeed     = 0f;
        #endregion

        #region Members
        private bool                                m_isOpen            = false;
        #endregion
    }
}
