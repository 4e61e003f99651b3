/*
 * Account screen for the Google Play connection: it shows the connection state, lets the user
 * connect or disconnect, toggles a stored auto-connect setting and can clear purchases along with
 * cloud saves. The first instance per run, when auto-connect is on and no player exists, blanks
 * the state machine's start state in Awake. Its Start then runs an automatic connect that shows a
 * loading box, then a result dialog, and finally invokes the main-screen transition. Connection
 * work runs in coroutines that update the button and status text once the returned task finishes.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Beldavik.UI {

    public class UIAccountMenu : MenuState {
        [SerializeField]
        [Header("Parameters")]
        private MenuStateMachine m_stateMachine;
        [SerializeField]
        private UIDialogBox m_dialogBox;
        [SerializeField]
        private UILoadingDialogBox m_loadingBox;
        [SerializeField]
        private Text m_googlePlayServiceStatus;
        [SerializeField]
        private Button m_googlePlayServiceButton;
        [SerializeField]
        private Toggle m_autoConnectToggle;
        [SerializeField]
        private Button m_syncSavesButton;
        [SerializeField]
        private Button m_resetPurchasesButton;

        [SerializeField]
        [Header("Transitions")]
        private UnityEvent m_onShowMainScreen;
        [SerializeField]
        private UnityEvent m_onShowSyncScreen;
        [SerializeField]
        private UnityEvent m_onGoBack;

        /// <summary>
        /// Static and never cleared here, so it is shared by every instance and auto-connect is
        /// started at most once.
        /// </summary>
        private static bool m_wasAutoConnectAttempted;

        /// <summary>
        /// Persisted in the save system's global state under a fixed key; the toggle writes through
        /// on every change.
        /// </summary>
        private bool AutoConnect {
            get { return Saving.SaveSystem.GlobalState.Get("GooglePlay.AutoConnect", true); }
            set { Saving.SaveSystem.GlobalState.Set("GooglePlay.AutoConnect", value); }
        }

        public void ShowSyncScreen() {
            m_onShowSyncScreen.Invoke();
        }

        public void GoBack() {
            m_onGoBack.Invoke();
        }

        /// <summary>
        /// The reset-purchases button is hidden on every entry, whatever the connection state; the
        /// other controls mirror IsConnected.
        /// </summary>
        public override void OnEnter() {
            base.OnEnter();

            m_resetPurchasesButton.gameObject.SetActive(false);

            if(GooglePlayService.IsConnected) {
                m_resetPurchasesButton.interactable = true;
                m_syncSavesButton.interactable = true;
                m_googlePlayServiceStatus.text = "(Connected)";
                m_googlePlayServiceButton.GetComponentInChildren<Text>().text = "Disconnect";
            }
            else {
                m_resetPurchasesButton.interactable = false;
                m_syncSavesButton.interactable = false;
                m_googlePlayServiceStatus.text = "(Disconnected)";
                m_googlePlayServiceButton.GetComponentInChildren<Text>().text = "Connect";
            }
        }

        /// <summary>
        /// Clearing StartState makes the machine's Start skip ChangeState, so no screen opens until
        /// the auto-connect coroutine invokes the main-screen transition. The condition matches the
        /// one in Start, which is checked before the flag is set there.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            if (AutoConnect && !m_wasAutoConnectAttempted && !PlayerController.Exists) {
                m_stateMachine.StartState = null;
            }
        }

        private void Start() {
            m_googlePlayServiceStatus.text = "(Disconnected)";
            m_googlePlayServiceButton.GetComponentInChildren<Text>().text = "Connect";
            m_syncSavesButton.interactable = false;
            m_resetPurchasesButton.interactable = false;

            // This is set before the listener is added, so the initial value is not written back
            // to the save state.
            m_autoConnectToggle.isOn = AutoConnect;

            m_googlePlayServiceButton.onClick.AddListener(OnConnectToGooglePlayService);
            m_autoConnectToggle.onValueChanged.AddListener(OnAutoConnectChanged);
            m_resetPurchasesButton.onClick.AddListener(OnResetPurchases);

            // The flag is set before the coroutine starts, so a later instance's Start sees it
            // even while the first attempt is still waiting.
            if (AutoConnect && !m_wasAutoConnectAttempted && !PlayerController.Exists) {
                m_wasAutoConnectAttempted = true;
                StartCoroutine(OnAutoConnect());
            }
        }

        private void OnConnectToGooglePlayService() {
            if (GooglePlayService.IsConnected) {
                GooglePlayService.Disconnect();
                m_syncSavesButton.interactable = false;
                m_resetPurchasesButton.interactable = false;
                m_googlePlayServiceStatus.text = "(Disconnected)";
                m_googlePlayServiceButton.GetComponentInChildren<Text>().text = "Connect";
            }
            else {
                StartCoroutine(ConnectToGooglePlayerService());
            }
        }

        private IEnumerator ConnectToGooglePlayerService() {
            m_googlePlayServiceStatus.text = "(Connecting...)";
            
            // Makes the screen non-interactable through the canvas group until the attempt and any
            // failure dialog are done, so the button cannot start a second connect.
            HasFocusSelf = false;
            GooglePlayTask task = GooglePlayService.Connect();
            yield return task;

            if (task.Success) {
                m_syncSavesButton.interactable = true;
                m_resetPurchasesButton.interactable = true;
                m_googlePlayServiceStatus.text = "(Connected)";
                m_googlePlayServiceButton.GetComponentInChildren<Text>().text = "Disconnect";
            }
            else {
                m_syncSavesButton.interactable = false;
                m_resetPurchasesButton.interactable = false;
                m_googlePlayServiceStatus.text = "(Disconnected)";
                m_googlePlayServiceButton.GetComponentInChildren<Text>().text = "Connect";
                // Yields what Open returns, so focus comes back only after that finishes.
                yield return m_dialogBox.Open("Failed to connect to Google Play services!", UIDialogBox.ButtonLayout.OK);
            }

            HasFocusSelf = true;
        }

        /// <summary>
        /// If already connected, it leaves at once without invoking the main-screen transition.
        /// </summary>
        private IEnumerator OnAutoConnect() {
            if (GooglePlayService.IsConnected) {
                yield break;
            }

            // Waits one frame so the Start methods of other components in the scene have run
            // before the boxes open.
            yield return null;
            bool connectedToCloudSaveService = false;

            m_loadingBox.Open("Connecting to Google Play services...");
            GooglePlayTask task = GooglePlayService.Connect();
            yield return task;

            if (task.Success) {
                connectedToCloudSaveService = true;
                m_syncSavesButton.interactable = true;
                m_resetPurchasesButton.interactable = true;
                m_googlePlayServiceStatus.text = "(Connected)";
                m_googlePlayServiceButton.GetComponentInChildren<Text>().text = "Disconnect";
            }
            else {
                // No controls change on failure; they keep the disconnected values set in Start.
                connectedToCloudSaveService = false;
            }

            m_loadingBox.Close();

            string message = null;
            if (connectedToCloudSaveService) {
                message = "Successfuly connected to Google Play services!";
            }
            else {
                message = "Failed to connect to Google Play services!";
            }
            yield return m_dialogBox.Open(message, MenuStackFlags.HideAndDontUpdate, UIDialogBox.ButtonLayout.OK);
            m_onShowMainScreen.Invoke();
        }

        private void OnAutoConnectChanged(bool autoConnect) {
            AutoConnect = autoConnect;
        }

        private void OnResetPurchases() {
            StartCoroutine(ResetPurchases());
        }

        private IEnumerator ResetPurchases() {
            m_loadingBox.Open("Reseting transaction history...");

            GooglePlayTask task = GooglePlayService.Billing.ClearInventory();
            yield return task;

            // Cloud data is deleted whether or not the billing task succeeded; the loop then polls
            // each frame until syncing ends.
            Saving.SaveSystem.CloudStorage.DeleteAll();
            Saving.SaveSystem.CloudStorage.Save();
            while (Saving.SaveSystem.CloudStorage.IsSyncing) {
                yield return null;
            }

            m_loadingBox.Close();
            if (!task.Success) {
                // This is not yielded on, so the coroutine ends right after opening the dialog.
                m_dialogBox.Open("Failed to reset transaction history!", UIDialogBox.ButtonLayout.OK);
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, which gives it
        /// this default ID.
        /// </summary>
        private void Reset() {
            ID = "UIAccountMenu";
        }

    }

}
