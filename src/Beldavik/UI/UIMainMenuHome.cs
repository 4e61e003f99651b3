/*
 * Main menu home screen whose buttons continue the last save, start a new game, open other screens
 * through inspector-assigned UnityEvents, or quit. Starting a new game asks for confirmation
 * through the dialog box only when save games exist; OnStartNewGame then makes sure a character
 * profile exists, creates a session and loads the character creation scene. The continue button is
 * shown only when at least one save game exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Beldavik.SceneManagement;
using Beldavik.Saving;

namespace Beldavik.UI
{
    /// <summary>
    /// Contains functionality for the home screen in 
    /// the MainMenu scene.
    /// </summary>
    public class UIMainMenuHome : MenuState
    {
        #region Public Methods

        public void ContinueLastGame()                          { SaveSystem.LoadLastSaveGame(); }

        public void StartNewGame()
        {
            // With no saves there is nothing to lose, so the prompt is skipped.
            if (SaveSystem.SaveGameManager.SaveGameCount > 0)
            {
                // "Are you sure?" prompt.
                m_dialogueBox.Open("Are you sure you want to start a new game? Your autosaves will be lost.", UIDialogBox.ButtonLayout.AcceptAndDecline).Finished += (obj) => 
                {
                    // The Finished callback receives the task as an object, so it is cast back to
                    // read the result; declining does nothing.
                    if (((AsyncTask<bool>)obj).Value)
                    {
                        OnStartNewGame();
                    }
                };
            }
            else { OnStartNewGame(); }
        }

        public void ShowLoadGameScreen()                        { m_onShowLoadGameScreen.Invoke(); }

        public void ShowAccountScreen()                         { m_onShowAccountScreen.Invoke(); }

        public void ShowOptionsScreen()                         { m_onShowOptionsScreen.Invoke(); }

        public void ShowExtrasScreen()                          { m_onShowExtrasScreen.Invoke(); }

        /// <summary>
        /// Global state is saved before Application.Quit, which does not stop play mode in the
        /// editor.
        /// </summary>
        public void Quit()
        {
            // Save state.
            SaveSystem.SaveGlobalState();

            Application.Quit();
        }

        public override void OnEnter()
        {
            // Checked on every entry, so the continue button follows saves created or deleted
            // while away from this screen.
            base.OnEnter();

            // Enable continue button if we have something to show.
            m_continueButton.SetActive(SaveSystem.SaveGameManager.SaveGameCount > 0);
        }
        #endregion

        #region Private Methods
        private void OnStartNewGame()
        {
            // Prepare.
            if (SaveSystem.SaveGameManager.CharacterProfileCount == 0)
            {
                // Existing profiles are left as they are; a default one is made only when the
                // count is zero.
                SaveSystem.SaveGameManager.CreateDefaultCharacterProfile();
            }

            // Create new session.
            SaveSystem.CreateNewSession();

            // Start load into character creation scene.
            SceneManagement.SceneManager.LoadSceneAsync(m_characterCreationScene);
        }
        #endregion

        #region Editor Methods
        private void Reset() { ID = "UIMainMenuHome"; }
        #endregion

        #region Inspector Methods
        [Header("Parameters")]
        [SerializeField] private GameObject m_continueButton        = null;
        [SerializeField] private UIDialogBox m_dialogueBox          = null;
        [SerializeField] private string m_characterCreationScene    = null;

        [Header("Transitions")]
        [SerializeField] private UnityEvent m_onShowLoadGameScreen  = new UnityEvent();
        [SerializeField] private UnityEvent m_onShowAccountScreen   = new UnityEvent();
        [SerializeField] private UnityEvent m_onShowOptionsScreen   = new UnityEvent();
        [SerializeField] private UnityEvent m_onShowExtrasScreen    = new UnityEvent();
        #endregion
    }
}
