using System;
using System.Collections.Generic;
using UnityEngine;
using Beldavik.SceneManagement;
using PixelCrushers.DialogueSystem;

namespace Beldavik.Saving
{
	// Encapsulates all of the save-related operations:
	// - Loading
	// - Preserving data
	// - Instantiating prefabs at runtime
	// - Managing snapshots
	public class SaveSystem : MonoBehaviour
	{
		[SerializeField]
		private bool m_dontDestroyOnLoad = true;
		
		[SerializeField]
		private ResourceCollection m_globalResources;

		[SerializeField]
		private SaveLocation m_saveLocation;

		[SerializeField]
		private int m_maxAutoSaves;

		[SerializeField]
		private int m_maxQuickSaves;

		[SerializeField]
		private float m_cloudStorageUploadInterval;

		/// <summary>
		/// Registered collectors in registration order; a save walks them in this order, so a
		/// collector registered later writes after earlier ones into the same state.
		/// </summary>
		private List<ISaveDataCollector> m_dataCollectors;
		private DataStorage m_globalState;
		private DataStorage m_temporaryState;

		private ICloudStorage m_cloudStorage;

		/// <summary>
		/// Never null while the instance lives: created in Awake and only swapped for a non-null
		/// state.
		/// </summary>
		private SaveState m_currentSession;
		private SaveGameManager m_saveGameManager;
		private SceneDataCollector m_runtimeObjectManager;
		private DataSerializer m_serializer;
		private Texture2D m_screenshot;
		
		/// <summary>
		/// Only the first SaveSystem to wake becomes the instance; every static entry point is a
		/// no-op (or returns null/false) while it is null.
		/// </summary>
		private static SaveSystem m_instance = null;

		/// <summary>
		/// If set to true, the game will be automatically saved.
		/// </summary>
		public static bool IsAutoSaveRequired { get; set; }

		/// <summary>
		/// True if the game is currently loading a save game. False otherwise.
		/// </summary>
		public static bool IsLoadingGame { get; private set; }
		
		/// <summary>
		/// Returns true if there is an instance of the save system in the level.
		/// </summary>
		public static bool Exists { get { return ( m_instance != null ); } }
		
		/// <summary>
		/// Gets the save game manager responsible for setting/modifying save-related data.
		/// </summary>
		public static SaveGameManager SaveGameManager { get { return ( m_instance != null ) ? m_instance.m_saveGameManager : null; } }
		
		/// <summary>
		/// Gets the global list of resources.
		/// </summary>
		public static ResourceCollection GlobalResources { get { return ( m_instance != null ) ? m_instance.m_globalResources : null; } }

		/// <summary>
		/// Gets the global state.
		/// </summary>
		public static DataStorage GlobalState { get { return ( m_instance != null ) ? m_instance.m_globalState : null; } }

		/// <summary>
		/// Gets the temporary state.
		/// </summary>
		public static DataStorage TempState { get { return ( m_instance != null ) ? m_instance.m_temporaryState : null; } }

		/// <summary>
		/// The object that is in charge of managing the cloud storage.
		/// </summary>
		public static ICloudStorage CloudStorage { get { return ( m_instance != null ) ? m_instance.m_cloudStorage : null; } }

		/// <summary>
		/// Gets the current game session.
		/// </summary>
		public static SaveState Session { get { return ( m_instance != null ) ? m_instance.m_currentSession : null; } }

		/// <summary>
		/// Creates a new session. The current one will be discarded, unless it has been saved before.
		/// </summary>
		public static void CreateNewSession()
		{
			if ( m_instance != null )
			{
				// A fresh state replaces the old one outright, so unsaved scene data of the
				// previous session is lost.
				m_instance.m_currentSession = new SaveState();
				TimeManager.ResetTimePlayed( 0.0f );
				// Dialogue System variables are reset too, otherwise quest and conversation state
				// would leak from the discarded session.
				PixelCrushers.DialogueSystem.PersistentDataManager.Reset( DatabaseResetOptions.KeepAllLoaded );
			}
		}
		
		/// <summary>
		/// Change the current game session.
		/// </summary>
		/// <param name="newSession"> The session to use as a current one. </param>
		public static void ChangeSession( SaveState newSession )
		{
			if ( m_instance != null && newSession  != null )
			{
				m_instance.m_currentSession = newSession;
			}
		}

		/// <summary>
		/// Saves global settings to user folder.
		/// </summary>
		public static bool SaveGlobalState()
		{
			if ( m_instance != null )
			{
				return m_instance.OnSaveGlobalState();
			}

			return false;
		}

		/// <summary>
		/// Save a game.
		/// </summary>
		/// <param name="saveGame"> The save game to save. </param>
		/// <param name="overrideTitle"> If not null, the save game's title will be replaced with this one. Useful for when Auto Saving. </param>
		public static void SaveGame( SaveGame saveGame, string overrideTitle = null )
		{
			// Saving is refused whenever no player exists or the player forbids it, so callers get
			// no feedback that nothing was written.
			if ( m_instance != null && saveGame != null && SaveSystemUtils.CanGameBeSaved )
			{
				m_instance.OnSaveGame( saveGame, overrideTitle );
			}
		}

		/// <summary>
		/// Save a game by title.
		/// </summary>
		/// <param name="title"> The title of the save file. This title will be visible in the save/load menu. </param>
		public static void SaveGame( string title )
		{
			if ( m_instance != null && !string.IsNullOrEmpty( title ) && SaveSystemUtils.CanGameBeSaved )
			{
				m_instance.OnSaveGame( title );
			}
		}

		/// <summary>
		/// Saves the checkpoint. This is a special save not available to players.
		/// </summary>
		public static void SaveCheckpoint()
		{
			if ( m_instance != null && SaveSystemUtils.CanGameBeSaved )
			{
				m_instance.OnSaveCheckpoint();
			}
		}

		/// <summary>
		/// Invokes auto save callback without showing the popup balloon.
		/// </summary>
		public static void AutoSave()
		{
			if ( m_instance != null && SaveSystemUtils.CanGameBeSaved )
			{
				m_instance.OnAutoSave();
			}
		}

		/// <summary>
		/// Invokes quick save callback without showing the popup balloon.
		/// </summary>
		public static void QuickSave()
		{
			if ( m_instance != null && SaveSystemUtils.CanGameBeSaved )
			{
				m_instance.OnQuickSave();
			}
		}

		/// <summary>
		/// Loads the game.
		/// </summary>
		/// <param name="saveGame"> The save game to load. </param>
		public static void LoadGame( SaveGame saveGame )
		{
			// if not currently in the middle of loading another game
			if ( m_instance != null && saveGame != null && !IsLoadingGame )
			{
				// The guard on IsLoadingGame stops a second load from starting before the first
				// finishes.
				SaveGameLoader loader = SaveGameLoader.Create( saveGame );
				ILoadingOperation loadingOp = loader.Load();
				if ( loadingOp != null )
				{
					// Set only once a loading operation really exists, so a null operation cannot
					// leave loading stuck as true.
					IsLoadingGame = true;
					loadingOp.Started += ( ILoadingOperation obj ) => 
					{
						// The session is swapped when loading starts, before scene objects run
						// Start and restore from it.
						m_instance.OnLoadSession( ( obj as SaveGameLoadingOperation ).SaveGame );
					};
					
					loadingOp.Finished += ( ILoadingOperation obj ) => 
					{
						if ( !( obj as SaveGameLoadingOperation ).Success )
						{
							// A failed load clears whatever was read, so the game does not
							// continue with a half-applied session.
							m_instance.m_currentSession.Clear();
						}
						
						IsLoadingGame = false;
					};
				}
			}
		}

		/// <summary>
		/// Loads the last save game.
		/// </summary>
		public static void LoadLastSaveGame()
		{
			if ( m_instance != null )
			{
				LoadGame( SaveGameManager.GetNewestSaveGame() );
			}
		}

		/// <summary>
		/// Only loads quick save files.
		/// </summary>
		public static void QuickLoad()
		{
			if ( m_instance != null )
			{
				LoadGame( SaveGameManager.GetNewestSaveGame( SaveGameType.QuickSave ) );
			}
		}

		/// <summary>
		/// Stores information about each object inside the current active scene.
		/// </summary>
		public static void PreserveData()
		{
			if ( m_instance != null )
			{
				m_instance.OnPreserveData();
			}
		}
		
		/// <summary>
		/// Stores information about the specified object inside the current active scene.
		/// </summary>
		/// <param name="dataCollector"> The game object to preserve the data from. </param>
		public static void PreserveData( ISaveDataCollector dataCollector )
		{
			if ( m_instance != null )
			{
				m_instance.OnPreserveData( dataCollector );
			}
		}
		
		/// <summary>
		/// Restores information about the specified object inside the current active scene.
		/// </summary>
		/// <param name="dataCollector"> The game object to restore data to. </param>
		public static void RestoreData( ISaveDataCollector dataCollector )
		{
			if ( m_instance != null )
			{
				m_instance.OnRestoreData( dataCollector );
			}
		}
		
		/// <summary>
		/// Instantiates a prefab at runtime ( outside the scene ) which then preserved, thus restored afterwards.
		/// </summary>
		public static GameObject InstantiateRuntimeObject( GameObject prefab )
		{
			if ( m_instance != null && m_instance.m_runtimeObjectManager != null )
			{
				return m_instance.m_runtimeObjectManager.InstantiateRuntimeObject( prefab );
			}
			
			// Without a registered manager the object is still spawned but is not tracked, so it
			// will not be saved.
			return GameObject.Instantiate( prefab );
		}
		
		/// <summary>
		/// Instantiates a prefab at runtime ( outside the scene ) which then preserved, thus restored afterwards.
		/// </summary>
		/// <param name="position"> The position in the world. </param>
		/// <param name="rotation"> The rotation in the world. </param>
		public static GameObject InstantiateRuntimeObject( GameObject prefab, Vector3 position, Quaternion rotation )
		{
			if ( m_instance != null && m_instance.m_runtimeObjectManager != null )
			{
				return m_instance.m_runtimeObjectManager.InstantiateRuntimeObject( prefab, position, rotation );
			}
			
			GameObject obj = GameObject.Instantiate( prefab );
			obj.transform.position = position;
			obj.transform.rotation = rotation;
			
			return obj;
		}
		
		/// <summary>
		/// Register a saveable data that will be preserved when the game is being saved.
		/// </summary>
		/// <param name="dataCollector"> The object to save the data from. </param>
		public static void Register( ISaveDataCollector dataCollector )
		{
			if ( m_instance != null )
			{
				m_instance.m_dataCollectors.Add( dataCollector );
			}
		}

		/// <summary>
		/// Unregister a saveable data that was previously registered.
		/// </summary>
		/// <param name="dataCollector"> The object to unsubscribe. </param>
		public static void Unregister( ISaveDataCollector dataCollector )
		{
			if ( m_instance != null )
			{
				m_instance.m_dataCollectors.Remove( dataCollector );
			}
		}

		/// <summary>
		/// Register a runtime object manager that will do the spawning and restoring of all objects that are instantiated at runtime.
		/// </summary>
		/// <param name="runtimeObejctManager"> The component that will manage the restoring of runtime-instantiated prefabs. </param>
		public static void Register( SceneDataCollector runtimeObejctManager )
		{
			if ( m_instance != null )
			{
				m_instance.m_runtimeObjectManager = runtimeObejctManager;
			}
		}

		/// <summary>
		/// Unregisters a runtime object manager.
		/// </summary>
		/// <param name="runtimeObejctManager"> The component that will manage the restoring of runtime-instantiated prefabs. </param>
		public static void Unregister( SceneDataCollector runtimeObejctManager )
		{
			// Only clears the manager if it is the one registered, so a late unregister from an
			// old scene cannot drop a newer scene's manager.
			if ( m_instance != null && m_instance.m_runtimeObjectManager == runtimeObejctManager )
			{
				m_instance.m_runtimeObjectManager = null;
			}
		}


		private void Awake()
		{
			if ( m_instance == null )
			{
				m_instance = this;

				// Placeholder size; the texture is resized to match each screenshot before pixels
				// are read.
				m_screenshot = new Texture2D( 1, 1 );
				m_serializer = new ProtobufDataSerializer();
				m_dataCollectors = new List<ISaveDataCollector>();
				
#if UNITY_EDITOR
				m_cloudStorage = new EditorCloudStorage( m_cloudStorageUploadInterval );
#else
				m_cloudStorage = new CloudStorage( m_cloudStorageUploadInterval );
#endif

				m_temporaryState = new DataStorage();
				m_currentSession = new SaveState();
				// Falls back to an empty storage when the settings file is missing or unreadable.
				m_globalState = OnLoadGlobalState();

				m_saveGameManager = new SaveGameManager( m_saveLocation, m_serializer );
				m_saveGameManager.ScanForCharacterProfiles();
				
				if ( m_saveGameManager.CharacterProfileCount > 0 )
				{
					// apply changes on the most recent profile
					m_saveGameManager.SortCharacterProfilesByDate();
					// Index 0 is the newest profile after the sort above.
					m_saveGameManager.ChangeCharacterProfile( 0 );
				}
				
				// create the persistent data folder if it doesn't exist
				SaveSystemUtils.CreateDirectory( SaveSystemUtils.GetPersistentDataFolder( m_saveLocation ) );
				
				if ( m_dontDestroyOnLoad )
				{
					DontDestroyOnLoad( gameObject );
				}
			}
			else
			{
				// Only this component is removed, not its game object, so duplicates in later
				// scenes leave their object behind.
				Destroy( this );
			}
		}
		
		private void OnDestroy()
		{
			if ( m_instance == this )
			{
				if ( m_screenshot != null )
				{
					Destroy( m_screenshot );
				}
				
				// Paired with creation in Awake; only the instance that owns the storage disposes
				// it.
				m_cloudStorage.Dispose();
				
				m_instance = null;
			}
		}

		private void Update()
		{
			m_cloudStorage.Update();
		}
		
		private bool OnSaveGlobalState()
		{
			return m_serializer.Save( SaveSystemUtils.GetUserSettingsPath( m_saveLocation ), m_globalState );
		}

		private DataStorage OnLoadGlobalState()
		{
			DataStorage storage = m_serializer.Load( SaveSystemUtils.GetUserSettingsPath( m_saveLocation ) );
			return ( storage != null ) ? storage : new DataStorage();
		}

		private void OnSaveGame( SaveGame saveGame, string overrideTitle = null )
		{
			if ( saveGame != null )
			{
				// Works on a copy of the session so a failed write leaves the live session
				// untouched.
				SaveState state = new SaveState( m_currentSession );
				
				// preserve data for everyone ( their position, rotation, etc... )
				for ( int i = 0; i < m_dataCollectors.Count; ++i )
				{
					// Active pass, unlike the passive pass used by PreserveData when leaving a
					// scene.
					m_dataCollectors[i].Collect( state, SavePass.Active );
				}
				
				// store the fast travel database into the state
				FastTravelDatabase.Save( state );

				// store the dialogue system database
				state.dialogueSystemData = Utility.StringToByteArray( PersistentDataManager.GetSaveData() );
				
				// fill up the save game info
				saveGame.SceneName = SaveSystemUtils.GetActiveSceneName();
				saveGame.StreamingScene = SaveSystemUtils.IsActiveSceneStreamable();
				saveGame.Timestamp = DateTime.Now;
				saveGame.TimePlayed = TimeManager.unscaledTimePlayed;
				
				// replace title if we have to
				if ( !string.IsNullOrEmpty( overrideTitle ) )
				{
					saveGame.Title = overrideTitle;
				}

				// actually save the game
				bool success = m_saveGameManager.SaveGame( saveGame, state );
				
				if ( success )
				{
					if ( saveGame.Type == SaveGameType.AutoSave )
					{
						// Trimming happens after a successful write, so with a limit of 3 the new
						// save is written first and older extra auto saves are removed afterwards.
						m_saveGameManager.TrimNumberOfSaveGames( SaveGameType.AutoSave, m_maxAutoSaves );
					}
					else if ( saveGame.Type == SaveGameType.QuickSave )
					{
						m_saveGameManager.TrimNumberOfSaveGames( SaveGameType.QuickSave, m_maxQuickSaves );
					}
					
					// save the screenshot to disk
					OnSaveScreenshot( saveGame );
				}
				
				// upload snapshots to cloud
				m_cloudStorage.Save();
			}
		}

		private void OnSaveScreenshot( SaveGame saveGame )
		{
			SaveSnapshotCamera camera = SaveSnapshotCamera.GetInstance();
			
			// The screenshot is taken asynchronously, so the save file exists on disk before its
			// image does.
			AsyncTask<RenderTexture> task = camera.TakeScreenshot();
			if ( task == null )
			{
				// another capture is running: this save keeps no screenshot
				return;
			}

			task.Finished += ( IAsyncTask obj ) =>
			{
				// save screenshot to disk
				if ( task.Value != null )
				{
					// Reuses one shared texture; two saves finishing close together write from the
					// same buffer.
					SaveSystemUtils.ConvertRenderTextureToTexture2D( task.Value, m_screenshot );
					SaveSystemUtils.SaveScreenshot( saveGame.ScreenshotPath, m_screenshot );
				}
			};
		}

		private void OnSaveGame( string title )
		{
			SaveGame saveGame = Beldavik.Saving.SaveGame.Create( m_saveGameManager.CurrentProfile, title, SaveGameType.ManualSave );
			OnSaveGame( saveGame );
		}

		private void OnSaveCheckpoint()
		{
			SaveGame saveGame = Beldavik.Saving.SaveGame.Create( m_saveGameManager.CurrentProfile, "Checkpoint", SaveGameType.Checkpoint );
			OnSaveGame( saveGame );
		}

		private void OnAutoSave()
		{
			SaveGame saveGame = Beldavik.Saving.SaveGame.Create( m_saveGameManager.CurrentProfile, "Autosave", SaveGameType.AutoSave );
			OnSaveGame( saveGame );
		}

		private void OnQuickSave()
		{
			SaveGame saveGame = Beldavik.Saving.SaveGame.Create( m_saveGameManager.CurrentProfile, "Quicksave", SaveGameType.QuickSave );
			OnSaveGame( saveGame );
		}

		private void OnLoadSession( SaveGame saveGame )
		{
			// Cleared first so a null save game or a failed read leaves an empty session rather
			// than the old one.
			m_currentSession.Clear();
			
			if ( saveGame != null )
			{
				SaveState state = m_saveGameManager.LoadGame( saveGame );
				if ( state != null )
				{
					// use this session from now on
					m_currentSession = state;
					
					// reset the timer
					TimeManager.ResetTimePlayed( saveGame.TimePlayed );
					
					// fetch information about fast travel points
					FastTravelDatabase.Load( m_currentSession );

					// retrieve and copy the saved data to the Dialogue System
					PersistentDataManager.ApplySaveData( Utility.ByteArrayToString( m_currentSession.dialogueSystemData ), DatabaseResetOptions.RevertToDefault );

					// remove the Dialogue System data
					m_currentSession.dialogueSystemData = null;
				}
			}
		}

		private void OnPreserveData()
		{
			for ( int i = 0; i < m_dataCollectors.Count; ++i )
			{
				OnPreserveData( m_dataCollectors[i] );
			}
		}
		
		private void OnPreserveData( ISaveDataCollector dataCollector )
		{
			// Writes into the live session, not a copy, so scene data survives scene changes
			// within the session.
			dataCollector.Collect( m_currentSession, SavePass.Passive );
		}

		private void OnRestoreData( ISaveDataCollector dataCollector )
		{
			dataCollector.Restore( m_currentSession );
		}

		/// <summary>
		/// Keeps at least one auto and one quick save, otherwise trimming could delete the save
		/// just written.
		/// </summary>
		private void OnValidate()
		{
			// just clamp these values to be at least 1
			m_maxAutoSaves = Mathf.Max( m_maxAutoSaves, 1 );
			m_maxQuickSaves = Mathf.Max( m_maxQuickSaves, 1 );
		}
	}
}
