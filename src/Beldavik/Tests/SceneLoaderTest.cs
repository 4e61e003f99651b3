/*
 * Each press of Space starts an async load of the scene named in sceneName through the project's
 * SceneManager.
 */
using UnityEngine;
using Beldavik.SceneManagement;

namespace Beldavik.Tests
{
    public class SceneLoaderTest : MonoBehaviour
    {
        public string sceneName;

        private void Update()
        {
            if(Input.GetKeyDown(KeyCode.Space))
            {
                SceneManager.LoadSceneAsync(sceneName);
            }
        }
    }
}
