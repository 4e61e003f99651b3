/*
 * Each frame, pressing Escape starts an async load of test_select_screen through the project's own
 * SceneManager.
 */
using UnityEngine;
using Beldavik.SceneManagement;

namespace Beldavik.Tests
{
    public class QuitTestOnEscape : MonoBehaviour
    {
        private void Update()
        {
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                SceneManager.LoadSceneAsync("test_select_screen");
            }
        }
    }
}
