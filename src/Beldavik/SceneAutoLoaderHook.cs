using UnityEngine;

using Beldavik.SceneManagement;

namespace Beldavik
{
	/// <summary>
	/// Scene autoloader component.
	/// </summary>
	public class SceneAutoLoaderHook : MonoBehaviour 
	{
		/// <summary>
		/// Scene to load.
		/// </summary>
		[SerializeField]
		private string m_sceneToLoad;

		/// <summary>
		/// Loading screen
		/// </summary>
		[SerializeField]
		private bool m_showLoadingScreen = true;

		//////////////////////////////////////////////////////////////////

		/// <summary>
		/// Gets or sets the name of the scene to load.
		/// </summary>
		/// <value>The name of the scene to load.</value>
		public string SceneToLoad
		{
			get { return m_sceneToLoad; }
			set { m_sceneToLoad = value; }
		}

		//////////////////////////////////////////////////////////////////

		private void Start ()
		{
			// An empty scene name does nothing, so the hook can sit in a scene without a target.
			if (!string.IsNullOrEmpty(m_sceneToLoad))
			{
				if (m_showLoadingScreen)
				{
					// This is the project's own SceneManager; the loading screen flag only chooses
					// between the asynchronous and the direct load.
					SceneManager.LoadSceneAsync(m_sceneToLoad);
				}
				else
				{
					SceneManager.LoadScene(m_sceneToLoad);
				}
			}
		}
	}
}
