/*
 * Game-over menu that opens itself after the player's Dead event, waiting m_openDelay seconds
 * before pushing its state. While shown it pauses time through TimeManager and unpauses on exit.
 * It offers loading the last save, opening the load screen through a UnityEvent, or loading the
 * main menu scene. The two load buttons are interactable only when at least one save game exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Beldavik;
using Beldavik.Saving;
using Beldavik.SceneManagement;

namespace Beldavik.UI
{
    /// <summary>
    /// Menu shown to the player when the player's character dies.
    /// </summary>
    public class UIGameOverMenu : MenuState
    {
        #region MonoBehaviour Methods
        private void Start()
        {
            m_playerController = PlayerController.GetInstance();
            // Subscribed in Start, so the PlayerController instance must exist by then; each raise
            // of Dead starts a new delayed open.
            m_playerController.Dead += () =>
            {
                StartCoroutine(OpenAsync());
            };
        }
        #endregion

        #region Public Methods
        public void LoadLastSaveGame()
        {
            SaveSystem.LoadLastSaveGame();
        }

        public void LoadGame()
        {
            m_onShowLoadGameScreen.Invoke();
        }

        public void Quit()
        {
            Beldavik.SceneManagement.SceneManager.LoadSceneAsync(m_mainMenuScene);
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Change interactability for load buttons.
            if (SaveSystem.SaveGameManager.SaveGameCount > 0)
            {
                // Enable buttons.
                m_loadLastSaveGameButton.interactable = true;
                m_loadSaveGameButton.interactable = true;
            }
            else
            {
                // Disable buttons.
                m_loadLastSaveGameButton.interactable = false;
                m_loadSaveGameButton.interactable = false;
            }
            
            // Paused after the buttons are set and undone in OnExit, so time resumes whenever this
            // state is left through OnExit.
            TimeManager.Pause();
        }

        public override void OnExit()
        {
            base.OnExit();
            TimeManager.UnPause();
        }
        #endregion
        
        #region Coroutines
        IEnumerator OpenAsync()
        {
            // WaitForSeconds counts scaled time, so the delay runs on game time, before OnEnter
            // pauses it.
            yield return new WaitForSeconds(m_openDelay);
            m_menuStateMachine.PushState(ID);
        }
        #endregion

        #region Editor Methods
        private void Reset()
        {
            ID = "UIGameOverMenu";
        }
        #endregion

        #region Inspector Methods
        [Header("Parameters")]
        [SerializeField] private MenuStateMachine   m_menuStateMachine          = null;
        [SerializeField] private Button             m_loadLastSaveGameButton    = null;
        [SerializeField] private Button             m_loadSaveGameButton        = null;
        [SerializeField] private string             m_mainMenuScene              = null;
        [SerializeField] private float              m_openDelay                 = 0f;

        [Header("Transitions")]
        [SerializeField] private UnityEvent         m_onShowLoadGameScreen      = new UnityEvent();
        #endregion

        #region Members
        private PlayerController m_playerController = null;
        #endregion
    }
}
