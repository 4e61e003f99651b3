/*
 * Keeps one static instance holding the loader prefab, and offers static entry points for a direct
 * load and a loader-driven async load. Both notify PersistentDataManager that the level will
 * unload before loading starts.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Beldavik.SceneManagement
{
    public class SceneManager : MonoBehaviour
    {
        [SerializeField] private GameObject m_sceneLoaderPrefab = null;
        [SerializeField] private bool m_dontDestroyOnLoad = false;

        private static SceneManager m_instance;

        public static string ActiveSceneName { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

        /// <summary>
        /// A second instance removes only its component, not its GameObject, so the first instance
        /// keeps serving the static calls.
        /// </summary>
        private void Awake()
        {
            if (m_instance != null)
            {
                Destroy(this);
            }

            else
            {
                m_instance = this;

                if (m_dontDestroyOnLoad)
                {
                    DontDestroyOnLoad(gameObject);
                }
            }
        }

        private void OnDestroy()
        {
            if (m_instance == this)
            {
                m_instance = null;
            }
        }

        public static void LoadScene(string sceneName)
        {
            PersistentDataManager.LevelWillBeUnloaded();
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
        }

        /// <summary>
        /// Needs a live instance, since the prefab is read from m_instance. It returns null when
        /// the loader rejects an empty scene name, and passes that null to the caller.
        /// </summary>
        public static ILoadingOperation LoadSceneAsync(string sceneName)
        {
            var loader = SceneLoader.Create(m_instance.m_sceneLoaderPrefab, sceneName);
            PersistentDataManager.LevelWillBeUnloaded();
            var operation = loader.Load();

            OnSceneLoading(operation);

            return operation;
        }

        /// <summary>
        /// The console is locked only for a started operation and unlocked when AboutToStart fires,
        /// one frame after Load.
        /// </summary>
        private static void OnSceneLoading(ILoadingOperation operation)
        {
            if (operation != null)
            {
                DebugConsole.Lock(false);
                operation.AboutToStart += (ILoadingOperation obj) => DebugConsole.Unlock();
            }
        }
    }
}
