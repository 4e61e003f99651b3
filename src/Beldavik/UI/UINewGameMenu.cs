/*
 * New-game screen state that runs the same steps as the home screen's new-game path but without a
 * confirmation prompt: make a default character profile if none exist, create a new session, then
 * start loading the character creation scene. GoBack fires an inspector-assigned UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;
using Beldavik.SceneManagement;
using Beldavik.Saving;

namespace Beldavik.UI
{
    public class UINewGameMenu : MenuState
    {
        #region Public Methods
        public void StartNewGame()
        {
            // Prepare.
            if (SaveSystem.SaveGameManager.CharacterProfileCount == 0)
            {
                // A default profile is added only when the count is zero, before the session is
                // created.
                SaveSystem.SaveGameManager.CreateDefaultCharacterProfile();
            }

            // Create new session.
            SaveSystem.CreateNewSession();

            // Start load into character creation scene.
            SceneManagement.SceneManager.LoadSceneAsync(m_characterCreationScene);
        }

        public void GoBack()                        { m_onGoBack.Invoke(); }
        #endregion

        #region Editor Methods
        private void Reset() { ID = "UINewGameMenu"; }
        #endregion

        #region Inspector Methods
        [Header("Parameters")]
        [SerializeField] private string m_characterCreationScene    = null;

        [Header("Transitions")]
        [SerializeField] private UnityEvent m_onGoBack              = new UnityEvent();
        #endregion
    }
}
