/*
 * Draws an immediate-mode menu that lists each configured test as a numbered button that loads its
 * scene, plus a Quit button pinned to the bottom. The scroll view is 100 px shorter than the
 * screen, so it stays clear of the Quit button drawn 35 px above the bottom edge.
 */
using UnityEngine;
using Beldavik.SceneManagement;

namespace Beldavik.Tests
{
    public class TestSelectScreen : MonoBehaviour
    {
        [System.Serializable]
        public class Test
        {
            public string name;
            public string scene;
        }

        [SerializeField]
        private Test[] m_tests;

        private Vector2 m_scrollPos = Vector2.zero;

        private void OnGUI()
        {
            m_scrollPos = GUILayout.BeginScrollView(m_scrollPos, GUILayout.Width(Screen.width - 30), GUILayout.Height(Screen.height - 100));

            for(int i = 0; i < m_tests.Length; i++)
            {
                // Single-digit numbers are padded with a zero: index 0 named Walk shows 01-Walk,
                // and index 9 shows 10-.
                string buttonLabel = string.Format(i + 1 < 10 ? "0{0}-{1}" : "{0}-{1}", i + 1, m_tests[i].name);
                if (GUILayout.Button(buttonLabel, GUILayout.Height(30)))
                {
                    SceneManager.LoadSceneAsync(m_tests[i].scene);
                    // After a click, the loop stops drawing the remaining buttons for this pass,
                    // but EndScrollView still runs, so the scroll view's Begin and End stay
                    // paired.
                    break;
                }

                GUILayout.Space(20);
            }

            GUILayout.EndScrollView();

            if(GUI.Button(new Rect(3, Screen.height - 35, Screen.width - 6, 30), "Quit"))
            {
                Application.Quit();
            }
        }
    }
}
