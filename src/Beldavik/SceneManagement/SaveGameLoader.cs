using UnityEngine;
using Beldavik.Saving;

namespace Beldavik.SceneManagement
{
	/// <summary>
	/// Short-lived object that forwards scene loading callbacks to a SaveGameLoadingOperation and
	/// destroys itself when done.
	/// </summary>
	public class SaveGameLoader : MonoBehaviour
	{
		#region FIELDS

		private SaveGameLoadingOperation m_loadingTask;
		private SaveGame m_saveGame;

		#endregion

		#region STATIC METHODS

		public static SaveGameLoader Create(SaveGame saveGame)
		{
			GameObject go = new GameObject("SaveGameLoader");
			SaveGameLoader loader = go.AddComponent<SaveGameLoader>();

			loader.m_saveGame = saveGame;
			loader.m_loadingTask = null;

			// Keeps this object, and so its callbacks, alive across the scene switch it starts.
			DontDestroyOnLoad(go);

			return loader;
		}

		#endregion

		#region LOADING

		/// <summary>
		/// Returns null and destroys itself when the scene load could not be started; callers must
		/// check.
		/// </summary>
		public ILoadingOperation Load()
		{
			// The scene comes from the save game, so m_saveGame must be set by Create first.
			ILoadingOperation task = SceneManager.LoadSceneAsync(m_saveGame.SceneName);

			// Check for successful task creation
			if (task != null)
			{
				// Create loading task
				m_loadingTask = new SaveGameLoadingOperation(m_saveGame);

				// Register scene-loading callbacks
				task.Started += HandleSceneLoadingStarted;
				task.AboutToStart += HandleSceneLoadingAboutToStart;
				task.Finished += HandleSceneLoadingFinished;

				// Return task to loader that requested it, it must not be null!
				return m_loadingTask;
			}
			else
			{
				// Destroy ourself, we shouldn't be loading anything
				Destroy(this.gameObject);

				// Return null because no loading task was made
				return null;
			}
		}

		#endregion

		#region SCENE LOADING CALLBACKS

		void HandleSceneLoadingStarted(ILoadingOperation op)
		{
			m_loadingTask.OnStart();
		}

		void HandleSceneLoadingAboutToStart(ILoadingOperation op)
		{
			m_loadingTask.OnAboutToStart();
		}

		void HandleSceneLoadingFinished(ILoadingOperation op)
		{
			if (op.Success)
			{
				// Scene loaded OK, now load the save game
				if (m_saveGame.StreamingScene)
				{
					// DO STREAMING LOAD
					// Need to wait for the player to be spawned before loading save game data

					var spawner = FindObjectOfType<StreamingPlayerSpawner>();
					// For streaming scenes the loader stays alive, and the operation stays
					// running, until the spawner reports the player.
					spawner.Spawned += () => {
						// Load the save game data once the spawner has spawned the player
						OnFinishLoadingTask(true);

						// We are done, so destroy ourself
						Destroy(this.gameObject);
					};
				}
				else
				{
					// DO NON-STREAMING LOAD
					OnFinishLoadingTask(true);

					// We are done, so destroy ourself
					Destroy(this.gameObject);
				}
			}
			else
			{
				// Tell task that loading failed
				OnFinishLoadingTask(false);

				// We are done, so destroy ourself
				Destroy(this.gameObject);
			}
		}

		void OnFinishLoadingTask(bool success)
		{
			// The null check makes finishing happen once; later calls do nothing.
			if (m_loadingTask != null)
			{
				m_loadingTask.OnFinish(success);

				m_loadingTask = null;
				m_saveGame = null;
			}
		}

		#endregion
	}
}
