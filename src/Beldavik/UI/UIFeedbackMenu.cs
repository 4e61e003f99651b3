/*
 * Feedback form state that validates an email address, subject and message and posts them as a web
 * form. SendFeedback checks the fields in order and, at the first failure, shows an OK dialog and
 * stops. Only when all three pass does SendFeedbackAsync show the loading box, post to the
 * configured form URL and report success or failure through the same dialog. The address of the
 * last successful send is kept in PlayerPrefs and prefilled each time the menu is entered.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Beldavik.UI
{
    public class UIFeedbackMenu : MenuState
    {
        #region Properties
        /// <summary>
        /// Stored under a fixed PlayerPrefs key; it is written only after a successful send and
        /// read back in OnEnter.
        /// </summary>
        private string LastUsedEmail    { get { return PlayerPrefs.GetString("LastUsedFeedbackEmail", null); } set { PlayerPrefs.SetString("LastUsedFeedbackEmail", value); } }
        #endregion

        #region Public Methods
        public void SendFeedback()
        {
            // Validate from field.
            if (!Utility.IsEmailAddressValid(m_fromField.text))
            {
                // Each failed check returns at once, so only the first problem is reported.
                m_dialogBox.Open("The email address you have entered is not valid!", MenuStackFlags.DrawOnly, UIDialogBox.ButtonLayout.OK);
                return;
            }

            // Validate subject field.
            if (!IsSubjectValid())
            {
                m_dialogBox.Open("Your feedback must contain a subject!", MenuStackFlags.DrawOnly, UIDialogBox.ButtonLayout.OK);
                return;
            }

            // Validate content field.
            if (!IsContentValid())
            {
                m_dialogBox.Open("Your feedback cannot be empty!", MenuStackFlags.DrawOnly, UIDialogBox.ButtonLayout.OK);
                return;
            }

            // Send feedback.
            StartCoroutine(SendFeedbackAsync());
        }

        public void GoBack()
        {
            m_onGoBack.Invoke();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            
            // Reset.
            m_fromField.text    = LastUsedEmail;
            // Subject and content are cleared on every entry, while the address is restored from
            // the saved value.
            m_subjectField.text = string.Empty;
            m_contentField.text = string.Empty;
        }
        #endregion

        #region Private Methods
        private bool IsSubjectValid()
        {
            // Any non-empty text passes, including text made only of spaces.
            return !string.IsNullOrEmpty(m_subjectField.text);
        }

        private bool IsContentValid()
        {
            return !string.IsNullOrEmpty(m_contentField.text);
        }
        #endregion

        #region Coroutines
        private IEnumerator SendFeedbackAsync()
        {
            // Show loading box.
            m_loadingBox.Open("Sending feedback...");

            // Create form.
            WWWForm form = new WWWForm();
            // The field IDs come from the GoogleFormsSettings value, so each input lands in
            // whichever form entry those IDs name.
            form.AddField(m_feedbackSettings.EmailFieldID,      m_fromField.text);
            form.AddField(m_feedbackSettings.SubjectFieldID,    m_subjectField.text);
            form.AddField(m_feedbackSettings.ContentFieldID,    m_contentField.text);

            // Create request.
            WWW request = new WWW(m_feedbackSettings.FormURL, form.data);
            // Yielding the WWW suspends the coroutine until the request completes, whether it
            // succeeded or not.
            yield return request;

            // Hide loading box.
            m_loadingBox.Close();

            // Check status.
            if (request.error == null)
            {
                // A null error counts as success; the response body is not inspected.
                m_dialogBox.Open("Your feedback has been sent! Thank you.", MenuStackFlags.DrawOnly, UIDialogBox.ButtonLayout.OK);

                // Save last used email.
                LastUsedEmail = m_fromField.text;

                // Subject and content are cleared so pressing send again fails validation instead
                // of posting the same text; the address is kept.
                m_subjectField.text = string.Empty;
                m_contentField.text = string.Empty;
            }
            else
            {
                Debug.LogError(request.error);
                // The error goes to the log and the user gets a retry message; the fields keep
                // their text so nothing needs retyping.
                m_dialogBox.Open("Your feedback could not be sent! Please try again.", MenuStackFlags.DrawOnly, UIDialogBox.ButtonLayout.OK);
            }
        }
        #endregion

        #region Editor Methods
        private void Reset() { ID = "UIFeedbackMenu"; }
        #endregion

        #region Inspector Methods
        [Header("Parameters")]
        [SerializeField] private GoogleFormsSettings    m_feedbackSettings  = new GoogleFormsSettings();
        [SerializeField] private UIDialogBox            m_dialogBox         = null;
        [SerializeField] private UILoadingDialogBox     m_loadingBox        = null;
        [SerializeField] private InputField             m_fromField         = null;
        [SerializeField] private InputField             m_subjectField      = null;
        [SerializeField] private InputField             m_contentField      = null;

        [Header("Transitions")]
        [SerializeField] private UnityEvent m_onGoBack = new UnityEvent();
        #endregion
    }
}
