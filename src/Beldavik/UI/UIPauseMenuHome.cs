/*
 * Pause-menu home screen that opens itself on the PauseMenu button, freezes time while it is the
 * active menu state, and routes to the save, load and account screens through inspector-wired
 * events. Open and Close go through the shared MenuStateMachine, and OnEnter and OnExit pair
 * TimeManager.Pause with UnPause.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using TeamUtility.IO;

using Beldavik.SceneManagement;

namespace Beldavik.UI {

    public class UIPauseMenuHome : MenuState {

        [Header("Parameters")]
        [SerializeField] private MenuStateMachine m_menuStateMachine = null;
        [SerializeField] private UIDialogBox m_dialogBox = null;
        [SerializeField] private Button m_saveGameButton = null;
        [SerializeField] private string m_mainMenuScene = null;

        [Header("Transitions")]
        [SerializeField] private UnityEvent m_onShowSaveGameScreen = null;
        [SerializeField] private UnityEvent m_onShowLoadGameScreen = null;
        [SerializeField] private UnityEvent m_onShowAccountScreen = null;

        private PlayerController m_playerController;

        /// <summary>
        /// When the player controller reports the game can't be saved, an OK dialog is shown
        /// instead of the save screen.
        /// </summary>
        public void ShowSaveGameScreen() {
            if (m_playerController.CanGameBeSaved)
                m_onShowSaveGameScreen.Invoke();
            else
                m_dialogBox.Open("Can't save the game right now!", UIDialogBox.ButtonLayout.OK);
        }

        public void ShowLoadGameScreen() {
            m_onShowLoadGameScreen.Invoke();
        }

        public void ShowAccountScreen() {
            m_onShowAccountScreen.Invoke();
        }

        public override void OnEnter() {
            base.OnEnter();
            TimeManager.Pause();
            // Recomputed on each entry: the save button is disabled while the player is in combat.
            m_saveGameButton.interactable = !m_playerController.IsInCombat;
        }

        public override void OnExit() {
            base.OnExit();
            TimeManager.UnPause();
        }

        /// <summary>
        /// The IsOpen guards keep Open from pushing this state twice and Close from popping when
        /// this menu isn't open.
        /// </summary>
        public void Open() {
            if (!IsOpen)
                m_menuStateMachine.PushState(ID);
        }

        public void Close() {
            if (IsOpen)
                m_menuStateMachine.PopState();
        }

        public void Quit() {
            SceneManager.LoadSceneAsync(m_mainMenuScene);
        }

        private void Start() {
            m_playerController = PlayerController.GetInstance();
        }

        private void Update() {
            // Update only opens the menu; closing is left to Close and the state transitions.
            if (!IsOpen && InputManager.GetButtonDown("PauseMenu"))
                Open();
        }

        private void Reset() {
            ID = "UIPauseMenuHome";
        }

    }

}
