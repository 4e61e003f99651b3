/*
 * Modal prompt that shows a message with either an Accept and Decline pair or a single OK button
 * and reports the choice through an AsyncTask<bool>. Open pushes this state onto the menu state
 * machine and hands back a fresh task. A button click pops the state, finishes the task with true
 * or false and clears it so the next Open can run. The two-argument Open reuses the stack flags
 * remembered in Start, so it depends on Start having run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    public class UIDialogBox : MenuState
    {
        #region Properties
        /// <summary>
        /// Pending result of the open prompt; it is non-null exactly while a prompt is waiting, and
        /// that is what makes a second Open return null.
        /// </summary>
        private AsyncTask<bool> m_task;
        /// <summary>
        /// Stack flags captured in Start and restored by the two-argument Open, so flags passed by
        /// an earlier caller (for example DrawOnly) do not carry over to the next prompt.
        /// </summary>
        private MenuStackFlags m_originalStackFlags;
        #endregion

        #region Public Methods
        public AsyncTask<bool> Open(string message, ButtonLayout buttonLayout)
        {
            return Open(message, m_originalStackFlags, buttonLayout);
        }

        /// <summary>
        /// Returns null instead of a task when a prompt is already pending, and the current message
        /// and buttons stay as they are.
        /// </summary>
        public AsyncTask<bool> Open(string message, MenuStackFlags stackFlags, ButtonLayout buttonLayout)
        {
            if (m_task == null)
            {
                m_task = new AsyncTask<bool>();
                m_content.text = message;

                // Ensure this state is on top.
                StackFlags = stackFlags;
                m_stateMachine.PushState(ID);

                // Apply layout setting.
                ApplyLayout(buttonLayout);

                return m_task;
            }
            return null;
        }
        #endregion

        #region Unity Methods
        private void Start()
        {
            m_acceptButton.onClick.AddListener(OnAccepted);
            m_declineButton.onClick.AddListener(OnDeclined);
            m_okButton.onClick.AddListener(OnAccepted);
            // The OK button shares OnAccepted, so a single-button prompt always completes with
            // true.
            m_originalStackFlags = StackFlags;
        }
        #endregion

        #region Private Methods
        private void OnAccepted()
        {
            // The state is popped before the task finishes, so anything reacting to the result
            // already sees this box closed; m_task is cleared only afterwards, so a listener that
            // calls Open during Finish gets null.
            m_stateMachine.PopState();
            m_task.Finish(true);
            m_task = null;
        }

        private void OnDeclined()
        {
            m_stateMachine.PopState();
            m_task.Finish(false);
            m_task = null;
        }

        /// <summary>
        /// Any layout other than AcceptAndDecline shows only the OK button.
        /// </summary>
        private void ApplyLayout(ButtonLayout layout)
        {
            if (layout == ButtonLayout.AcceptAndDecline)
            {
                m_acceptButton.gameObject.SetActive(true);
                m_declineButton.gameObject.SetActive(true);
                m_okButton.gameObject.SetActive(false);
            }
            else // Only OK Button
            {
                m_acceptButton.gameObject.SetActive(false);
                m_declineButton.gameObject.SetActive(false);
                m_okButton.gameObject.SetActive(true);
            }
        }
        #endregion

        #region Editor Methods
        private void Reset()
        {
            ID = "UIDialogBox";
        }
        #endregion

        #region Enumerations
        public enum ButtonLayout
        {
            AcceptAndDecline,
            OK
        }
        #endregion

        #region Inspector Methods
        [Header("Parameters")]
        [SerializeField] private MenuStateMachine   m_stateMachine      = null;
        [SerializeField] private Button             m_acceptButton      = null;
        [SerializeField] private Button             m_declineButton     = null;
        [SerializeField] private Button             m_okButton          = null;
        [SerializeField] private Text               m_content           = null;
        #endregion
    }
}
