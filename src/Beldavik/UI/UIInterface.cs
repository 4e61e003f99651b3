/*
 * Keeps one HUD reachable through a static Instance that Awake sets and OnDestroy clears, and
 * passes show, hide and text calls on to the prompt, message and notification objects set in the
 * inspector; a notification stays up for the set duration after its latest push.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    /// <summary>
    /// The HUD, one in the scene: the prompt shown while the player can interact with something,
    /// and its message; notifications, each shown for a few seconds.
    /// </summary>
    public class UIInterface : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_interactPrompt;
        [SerializeField]
        private Text m_interactMessage;
        [SerializeField]
        private Text m_notification;
        [SerializeField]
        private float m_notificationDuration = 3f;

        public static UIInterface Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // Clears only if this is still the registered HUD, so destroying an older HUD does not
            // unset a newer one that has replaced it.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void ShowInteractPrompt()
        {
            m_interactPrompt.SetActive(true);
        }

        public void HideInteractPrompt()
        {
            m_interactPrompt.SetActive(false);
        }

        public void SetInteractMessage(string message)
        {
            m_interactMessage.text = message;
        }

        /// <summary>
        /// The HUD's quest tracker.
        /// </summary>
        [SerializeField]
        private QuestTracker m_questTracker;

        public QuestTracker QuestTracker
        {
            get { return m_questTracker; }
        }

        public void PushNotification(string format, params object[] args)
        {
            m_notification.text = string.Format(format, args);
            m_notification.gameObject.SetActive(true);
            // Cancelling the pending hide restarts the timer: with 3 seconds, a second push at 2 s
            // keeps the text until 5 s.
            CancelInvoke("HideNotification");
            Invoke("HideNotification", m_notificationDuration);
        }

        private void HideNotification()
        {
            m_notification.gameObject.SetActive(false);
        }
    }
}
