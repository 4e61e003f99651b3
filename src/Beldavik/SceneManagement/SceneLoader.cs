/*
 * Drives a two-stage scene change through an object that survives scene loads. It shows a loading
 * screen prefab, switches synchronously to an intermediate loading scene, then loads the target
 * scene asynchronously while filling a progress bar. Control runs Load → OnBeginLoad → sceneLoaded
 * for the loading scene → OnLoadAsync → OnUpdateLoadingBar. Then sceneLoaded for the target scene
 * → OnSceneLoaded → Cleanup. One SceneLoadingOperation in m_loadingTask is notified at each stage
 * so callers can wait on it, and Create must run before Load because it sets the scene name the
 * chain reads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Beldavik.SceneManagement
{
    public class SceneLoader : MonoBehaviour
    {
        [SerializeField] private GameObject m_loadingScreenPrefab = null;
        /// <summary>
        /// Name of the intermediate scene; HandleSceneLoaded compares each loaded scene against it
        /// to tell the loading stage from the target.
        /// </summary>
        [SerializeField] private string m_loadingScreenScene = null;
        [SerializeField] private string m_loadingBarPath = null;
        [SerializeField] private string m_fallbackScene = null;
        [SerializeField] private SceneLoaderTips loadingTips = null;
        [SerializeField] private float m_turnOffDelay = 2.5f;

        private Text loadingTipText;
        private SceneLoadingOperation m_loadingTask;
        private GameObject m_loadingScreen;
        private Image m_loadingBar;
        private string m_sceneName;

        /// <summary>
        /// The prefab must carry a SceneLoader component. DontDestroyOnLoad keeps this object, and
        /// every coroutine it runs, alive through both Single-mode loads.
        /// </summary>
        public static SceneLoader Create(GameObject prefab, string sceneName)
        {
            GameObject instance = Instantiate(prefab);
            SceneLoader result = instance.GetComponent<SceneLoader>();
            instance.name = prefab.name;

            result.m_sceneName = sceneName;
            result.m_loadingTask = null;
            result.m_loadingScreen = null;
            result.m_loadingBar = null;

            result.loadingTipText = result.GetComponentInChildren<Text>();

            DontDestroyOnLoad(instance);

            return result;
        }

        private void SetLoadingTip()
        {
            loadingTipText.text = loadingTips.GetRandomTip();
        }

        /// <summary>
        /// The operation is returned before any loading happens, because the work runs in a
        /// coroutine over later frames. With an empty or null name it loads the fallback scene if
        /// set, destroys this loader and returns null, so callers must check for null.
        /// </summary>
        public ILoadingOperation Load()
        {
            if (!string.IsNullOrEmpty(m_sceneName))
            {
                m_loadingTask = new SceneLoadingOperation();
                StartCoroutine(OnBeginLoad());

                return m_loadingTask;
            }
            else
            {
                Debug.LogError("Scene name is not valid: " + m_sceneName);
                if (!string.IsNullOrEmpty(m_fallbackScene))
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene(m_fallbackScene);
                }

                Destroy(gameObject);
                return null;
            }
        }

        /// <summary>
        /// Stays subscribed across both loads: the call for the loading scene raises Started and
        /// begins the async load, and the call for any other scene begins the finishing steps.
        /// </summary>
        private void HandleSceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            if (scene.name == m_loadingScreenScene)
            {
                m_loadingTask.OnStart();
                StartCoroutine(OnLoadAsync());
            }

            else
            {
                StartCoroutine(OnSceneLoaded());
            }
        }

        private IEnumerator OnBeginLoad()
        {
            m_loadingScreen = Instantiate(m_loadingScreenPrefab);
            loadingTipText = m_loadingScreen.GetComponentInChildren<Text>();
            loadingTipText.text = loadingTips.GetRandomTip();
            m_loadingBar = m_loadingScreen.transform.Find(m_loadingBarPath).GetComponent<Image>();
            m_loadingBar.fillAmount = 0f;
            DontDestroyOnLoad(m_loadingScreen);

            yield return null;

            m_loadingTask.OnAboutToStart();
            yield return null;

            // Subscribing just before the load ensures the handler sees the loading scene's
            // sceneLoaded call.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += HandleSceneLoaded;
            UnityEngine.SceneManagement.SceneManager.LoadScene(m_loadingScreenScene, LoadSceneMode.Single);
        }

        private IEnumerator OnLoadAsync()
        {
            yield return null;

            Resources.UnloadUnusedAssets();

            yield return null;

            var asyncOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(m_sceneName, LoadSceneMode.Single);
            // A null result means the async load could not be started. The operation then finishes
            // with failure, the loader and screen are destroyed, and the fallback scene is loaded
            // if one is set.
            if (asyncOp != null)
            {
                StartCoroutine(OnUpdateLoadingBar(asyncOp));
            }

            else
            {
                OnFinishLoadingTask(false);
                Cleanup();
                if (!string.IsNullOrEmpty(m_fallbackScene))
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene(m_fallbackScene);
                }
            }
        }

        private IEnumerator OnUpdateLoadingBar(AsyncOperation asyncOp)
        {
            while (!asyncOp.isDone)
            {
                m_loadingBar.fillAmount = asyncOp.progress;
                yield return null;
            }
        }

        /// <summary>
        /// Waits until an existing player reports full initialization. Without a
        /// StreamingPlayerSpawner, it hides HUD and AI and blocks control for m_turnOffDelay
        /// seconds before restoring them. Only then does the operation finish, so waiting code
        /// resumes after this delay.
        /// </summary>
        private IEnumerator OnSceneLoaded()
        {
            PlayerController playerController = PlayerController.GetInstance();
            if (playerController != null)
            {
                while(!playerController.IsFullyInitialized)
                {
                    yield return null;
                }

                if (!StreamingPlayerSpawner.Exists)
                {
                    playerController.SetHUDVisibility(false);
                    playerController.SetAIVisibility(false);
                    playerController.SetControllable(false);

                    yield return new WaitForSeconds(m_turnOffDelay);

                    playerController.SetHUDVisibility(true);
                    playerController.SetAIVisibility(true);
                    playerController.SetControllable(true);
                }
            }

            OnFinishLoadingTask(true);
            Cleanup();
        }

        /// <summary>
        /// The static sceneLoaded handler must be removed before destruction, or later loads would
        /// call into a destroyed loader. Destroying the GameObject also stops its coroutines.
        /// </summary>
        private void Cleanup()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= HandleSceneLoaded;
            Destroy(m_loadingScreen);
            Destroy(gameObject);
        }

        private void OnFinishLoadingTask(bool success)
        {
            if (m_loadingTask != null)
            {
                m_loadingTask.OnFinish(success);
                m_loadingTask = null;
            }
        }
    }
}
