/*
 * Menu state that lists local saves and cloud saves side by side and copies, deletes or syncs them
 * between the device and the cloud save service. Start fetches both save managers; OnEnter clears
 * the lists and either builds them at once or first loads the cloud list in a coroutine. Clicking
 * an entry makes it m_selectedEntry and sets which buttons are usable. Each button starts a
 * coroutine that waits on dialog and cloud tasks, then rebuilds both lists from the managers with
 * ClearEntries followed by CreateEntries. A disconnect while the menu is entered empties the lists
 * and unloads the cloud data.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Beldavik.Saving;

namespace Beldavik.UI
{
    public class UISaveSyncMenu : MenuState
    {
		[Header("Parameters")]
		[SerializeField]
		private UIDialogBox m_dialogBox;
		[SerializeField]
		private UILoadingDialogBox m_loadingDialogBox;
		[SerializeField]
		private Button m_uploadButton;
		[SerializeField]
		private Button m_uploadAllButton;
        [SerializeField]
		private Button m_downloadButton;
		[SerializeField]
		private Button m_downloadAllButton;
		[SerializeField]
		private Button m_deleteButton;
		[SerializeField]
		private GameObject m_saveEntryTemplate;
        [SerializeField]
		private Transform m_localSaveEntryRoot;
        [SerializeField]
		private Transform m_cloudSaveEntryRoot;

		[Header("Transitions")]
		[SerializeField]
		private UnityEvent m_onGoBack;

		/// <summary>
		/// The entry that the single-item buttons act on; it is null after every rebuild and
		/// whenever nothing is selected.
		/// </summary>
		private UISyncSaveGameEntry m_selectedEntry;

		/// <summary>
		/// Both managers are assigned in Start, and OnEnter and the entry builders dereference
		/// them, so Start must have run before the menu is entered.
		/// </summary>
		private SaveGameManager m_saveGameManager;
		private ICloudSaveGameManager m_cloudSaveGameManager;

#region Public Methods

		public void UploadSave()
		{
			// Upload is only offered for a non-empty local entry; cloud entries go through
			// DownloadSave instead.
			if (m_selectedEntry != null && !m_selectedEntry.IsEmpty && !m_selectedEntry.IsCloudSave)
			{
				StartCoroutine(UploadSaveAsync());
			}
		}

		public void DownloadSave()
		{
			if (m_selectedEntry != null && !m_selectedEntry.IsEmpty && m_selectedEntry.IsCloudSave)
            {
				StartCoroutine(DownloadSaveAsync());
			}
		}

		/// <summary>
		/// Bulk actions need no selection; their buttons are enabled only when connected and the
		/// source list has at least one save.
		/// </summary>
		public void UploadAllSaves()
		{
			StartCoroutine(UploadAllSavesAsync());
		}

		public void DownloadAllSaves()
		{
			StartCoroutine(DownloadAllSavesAsync());
		}

		public void DeleteCloudSave()
		{
			// Unlike upload and download, this accepts local and cloud entries alike;
			// DeleteCloudSaveAsync picks the manager by IsCloudSave.
			if (m_selectedEntry != null && !m_selectedEntry.IsEmpty)
			{
				StartCoroutine(DeleteCloudSaveAsync());
			}
		}

		public void GoBack()
		{
			m_onGoBack.Invoke();
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// Subscribed only while the menu is entered; OnExit removes the same handler, so a
			// disconnect while the menu is not entered leaves these lists alone.
			GooglePlayService.Disconnected += HandleCloudServiceDisconnected;

			DeselectCurrentEntry();
			ClearEntries();

			// A cloud list loaded on an earlier visit is dropped if the service has since
			// disconnected, so the branch below reloads it or reports that sync is unavailable
			// rather than listing stale cloud saves.
			if (m_cloudSaveGameManager.IsLoaded && !GooglePlayService.IsConnected)
			{
				m_cloudSaveGameManager.Unload();
			}

			if (m_cloudSaveGameManager.IsLoaded)
			{
				CreateEntries();
			}
			else
            {
				StartCoroutine(LoadCloudSaveGameManagerAsync());
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			GooglePlayService.Disconnected -= HandleCloudServiceDisconnected;
		}

#endregion

		private void Start()
		{
			m_saveGameManager = SaveSystem.SaveGameManager;
			m_cloudSaveGameManager = GooglePlayService.CloudSave.SaveGameManager;

			m_saveEntryTemplate.SetActive(false);
		}

		/// <summary>
		/// Runs on the service's Disconnected event. The cloud list is emptied rather than kept, so
		/// the next OnEnter finds it unloaded and tries a fresh load.
		/// </summary>
		private void HandleCloudServiceDisconnected()
		{
			DeselectCurrentEntry();
			ClearEntries();

			m_cloudSaveGameManager.Unload();

			m_dialogBox.Open("You have been disconnected from the cloud save service!", 
			                 UIDialogBox.ButtonLayout.OK);
		}

#region Private Methods

		//===========================
		// Save Entries
		//===========================
		private void CreateEntries()
		{
			// A clone copies the template's active state, so the template is switched on only
			// while cloning and switched off again afterwards, keeping the template itself hidden.
			m_saveEntryTemplate.SetActive(true);

			for (int i = 0; i < m_saveGameManager.SaveGameCount; ++i)
			{
				ISaveGame saveGame = m_saveGameManager.GetSaveGame(i);
				UISyncSaveGameEntry entry = CreateEntry(saveGame, m_localSaveEntryRoot);
				// The ID is the index in the local manager; DeleteCloudSaveAsync passes it back to
				// m_saveGameManager.DeleteSaveGame.
				entry.ID = i;
			}

			for (int i = 0; i < m_cloudSaveGameManager.SaveGameCount; ++i)
			{
				ISaveGame saveGame = m_cloudSaveGameManager.GetSaveGame(i);

				// A skipped item still uses up its index, so cloud IDs stay equal to manager
				// indices. For example, with three cloud saves where index 1 is the internal file,
				// the two rows get IDs 0 and 2.
				if (saveGame.UniqueID == SaveSystem.CloudStorage.SaveID)
				{
					continue;		// Hide internal data files from the user
				}

				UISyncSaveGameEntry entry = CreateEntry(saveGame, m_cloudSaveEntryRoot);
				entry.ID = i;
			}

			m_saveEntryTemplate.SetActive(false);

			// A rebuild always ends with nothing selected: the single-item buttons are off, and
			// each bulk button is on only when connected and its source list is non-empty.
			m_selectedEntry = null;
			m_uploadButton.interactable = false;
			m_downloadButton.interactable = false;
			m_deleteButton.interactable = false;
			m_uploadAllButton.interactable = (IsConnected && m_saveGameManager.SaveGameCount > 0);
			m_downloadAllButton.interactable = (IsConnected && m_cloudSaveGameManager.SaveGameCount > 0);
		}

		private UISyncSaveGameEntry CreateEntry(ISaveGame saveGame, Transform saveEntryRoot)
		{
			// SetParent with false keeps the clone's local position, rotation and scale relative
			// to the new root instead of its world placement.
			GameObject newEntry = GameObject.Instantiate(m_saveEntryTemplate);
			newEntry.transform.SetParent(saveEntryRoot, false);
			
			UISyncSaveGameEntry entry = newEntry.GetComponent<UISyncSaveGameEntry>();
			entry.SetSaveGame(saveGame);
			// Every entry reports its clicks to the selection handler below.
			entry.Clicked += HandleSaveGameEntrySelected;

			return entry;
		}

		private void HandleSaveGameEntrySelected(UISaveGameEntry entry)
		{
			// Any previous selection is released first, so at most one entry is marked selected.
			DeselectCurrentEntry();

			UISyncSaveGameEntry syncEntry = entry as UISyncSaveGameEntry;

			// Clicking an empty slot leaves nothing selected, with only the bulk buttons possibly
			// enabled.
			if (entry != null && !entry.IsEmpty)
			{
				m_selectedEntry = syncEntry;
				m_selectedEntry.OnSelected();

				m_uploadButton.interactable = (IsConnected && !syncEntry.IsCloudSave);
				m_downloadButton.interactable = (IsConnected && syncEntry.IsCloudSave);
				// Delete needs a connection only for cloud saves, so a local save can be deleted
				// offline: with connected false and IsCloudSave false, this gives true.
				m_deleteButton.interactable = ((IsConnected && syncEntry.IsCloudSave) || (!syncEntry.IsCloudSave));
				m_uploadAllButton.interactable = (IsConnected && m_saveGameManager.SaveGameCount > 0);
				m_downloadAllButton.interactable = (IsConnected && m_cloudSaveGameManager.SaveGameCount > 0);
			}
			else
			{
				m_uploadButton.interactable = false;
				m_downloadButton.interactable = false;
				m_deleteButton.interactable = false;
				m_uploadAllButton.interactable = (IsConnected && m_saveGameManager.SaveGameCount > 0);
				m_downloadAllButton.interactable = (IsConnected && m_cloudSaveGameManager.SaveGameCount > 0);
			}
		}

		private void ClearEntries()
		{
			// DestroyImmediate removes the child at once, so childCount falls each pass and the
			// loop ends. A deferred Destroy would leave the count unchanged within this frame.
			while (m_localSaveEntryRoot.childCount > 0)
			{
				GameObject.DestroyImmediate(m_localSaveEntryRoot.GetChild(0).gameObject);
			}

			while (m_cloudSaveEntryRoot.childCount > 0)
			{
				GameObject.DestroyImmediate(m_cloudSaveEntryRoot.GetChild(0).gameObject);
			}

			m_selectedEntry = null;
			m_uploadButton.interactable = false;
			m_downloadButton.interactable = false;
			m_deleteButton.interactable = false;
			// Unlike DeselectCurrentEntry, this also turns the bulk buttons off, since the lists
			// stay empty until CreateEntries runs.
			m_uploadAllButton.interactable = false;
			m_downloadAllButton.interactable = false;
		}

		private void DeselectCurrentEntry()
		{
			// Does nothing without a selection, so button states set elsewhere are left untouched.
			if (m_selectedEntry != null)
			{
				m_selectedEntry.OnDeselected();
				m_selectedEntry = null;

				m_uploadButton.interactable = false;
				m_downloadButton.interactable = false;
				m_deleteButton.interactable = false;
				m_uploadAllButton.interactable = (IsConnected && m_saveGameManager.SaveGameCount > 0);
				m_downloadAllButton.interactable = (IsConnected && m_cloudSaveGameManager.SaveGameCount > 0);
			}
		}

		//===========================
		// Asynchronous Methods
		//===========================
		private IEnumerator UploadSaveAsync()
		{
			SaveGame localSaveGame = m_selectedEntry.SaveGame as SaveGame;
			// Local and cloud copies of one save share a UniqueID, which is how the matching cloud
			// record is found.
			CloudSaveGame cloudSave = m_cloudSaveGameManager.GetSaveGame(localSaveGame.UniqueID);

			// With no cloud copy yet, a new record with the same UniqueID is made. If a cloud copy
			// exists with a strictly later Timestamp, the user must confirm; equal timestamps are
			// overwritten without asking.
			if (cloudSave == null)
			{
				cloudSave = new CloudSaveGame();
				cloudSave.UniqueID = localSaveGame.UniqueID;
			}
			else if (cloudSave.Timestamp > localSaveGame.Timestamp)
			{
				// Prompt the user if a newer version of the save file already exists in the cloud
				AsyncTask<bool> dlgTask = m_dialogBox.Open("A newer version of this save file exists in the cloud. Are you sure you want to overwrite it?",
				                                           UIDialogBox.ButtonLayout.AcceptAndDecline);
				
				yield return dlgTask;

				if (!dlgTask.Value)
				{
					// Declining ends the coroutine before the rebuild, so the lists and the
					// selection stay as they were.
					yield break;			// Cancel the upload
				}
			}

			m_loadingDialogBox.Open("Uploading save game...");

			byte[] binaryData = null;
			byte[] screenshotData = null;

			// Attempt to read the save file and screenshot directly from the device's file system
			if (!SaveSystemUtils.ReadSaveFileBytes(localSaveGame, out binaryData, out screenshotData))
			{
				// A read failure also ends before the rebuild; the loading box is closed before
				// the error dialog opens.
				m_loadingDialogBox.Close();

				yield return m_dialogBox.Open("Failed to read save game from the device!", 
				              				  UIDialogBox.ButtonLayout.OK);

				yield break;
			}

			// All metadata is copied from the local save, so the cloud record's Timestamp equals
			// the local one and later comparisons between the two give neither copy as newer.
			cloudSave.Type = localSaveGame.Type;
			cloudSave.Title = localSaveGame.Title;
			cloudSave.Timestamp = localSaveGame.Timestamp;
			cloudSave.Version = localSaveGame.Version;
			cloudSave.Screenshot = screenshotData;

			AsyncTask<bool> uploadTask = m_cloudSaveGameManager.AddSaveGame(cloudSave, binaryData);
			yield return uploadTask;

			// Sorting runs after the upload whether or not it succeeded, before the lists are
			// rebuilt from the cloud manager.
			m_cloudSaveGameManager.SortByDate();
			
			m_loadingDialogBox.Close();
			
			if (!uploadTask.Value)
			{
				// Failed to upload save
				yield return m_dialogBox.Open("Failed to upload save game to the cloud!", 
				              				  UIDialogBox.ButtonLayout.OK);
			}

			ClearEntries();
			CreateEntries();
		}

		private IEnumerator UploadAllSavesAsync()
		{
			// Unlike UploadSaveAsync, nothing prompts here. Saves whose cloud copy is newer are
			// skipped silently, and read or upload failures only set anyErrors so the remaining
			// saves still go; a single dialog reports the failures at the end.
			bool anyErrors = false;

			m_loadingDialogBox.Open("Uploading save games...");

			for (int i = 0; i < m_saveGameManager.SaveGameCount; ++i)
			{
				SaveGame localSaveGame = m_saveGameManager.GetSaveGame(i);
				CloudSaveGame cloudSave = m_cloudSaveGameManager.GetSaveGame(localSaveGame.UniqueID);

				if (cloudSave == null)
				{
					cloudSave = new CloudSaveGame();
					cloudSave.UniqueID = localSaveGame.UniqueID;
				}
				else if (cloudSave.Timestamp > localSaveGame.Timestamp)
				{
					// A newer version of this save file already exists in the cloud
					continue;
				}

				byte[] binaryData = null;
				byte[] screenshotData = null;

				if (!SaveSystemUtils.ReadSaveFileBytes(localSaveGame, out binaryData, out screenshotData))
				{
					// Skip this file and continue
					anyErrors = true;
					continue;
				}

				cloudSave.Type = localSaveGame.Type;
				cloudSave.Title = localSaveGame.Title;
				cloudSave.Timestamp = localSaveGame.Timestamp;
				cloudSave.Version = localSaveGame.Version;
				cloudSave.Screenshot = screenshotData;

				AsyncTask<bool> uploadTask = m_cloudSaveGameManager.AddSaveGame(cloudSave, binaryData);
				// Uploads run one at a time, and each task is yielded before its Value is read.
				yield return uploadTask;

				if (!uploadTask.Value)
				{
					anyErrors = true;
				}
			}
			
			// Sorted once after all the uploads rather than after each one.
			m_cloudSaveGameManager.SortByDate();
			m_loadingDialogBox.Close();

			if (anyErrors)
			{
				yield return m_dialogBox.Open("Some of the save files could not be uploaded!", 
				              				  UIDialogBox.ButtonLayout.OK);
			}

			ClearEntries();
			CreateEntries();
		}

		private IEnumerator DownloadSaveAsync()
		{
			CloudSaveGame cloudSave = m_selectedEntry.SaveGame as CloudSaveGame;
			SaveGame localSaveGame = m_saveGameManager.GetSaveGame(cloudSave.UniqueID);
			
			// This mirrors the upload check: only a strictly newer local copy prompts, and with no
			// local copy the download goes ahead.
			if (localSaveGame != null && localSaveGame.Timestamp > cloudSave.Timestamp)
			{
				// Prompt the user if a newer version of the save file already exists on the device
				AsyncTask<bool> dlgTask = m_dialogBox.Open("A newer version of this save file exists on the device. Are you sure you want to overwrite it?",
				                                           UIDialogBox.ButtonLayout.AcceptAndDecline);
				
				yield return dlgTask;

				if (!dlgTask.Value)
				{
					yield break;			// Cancel the download
				}
			}

			m_loadingDialogBox.Open("Downloading save game...");

			AsyncTask<byte[]> downloadTask = m_cloudSaveGameManager.LoadSaveGame(cloudSave);
			yield return downloadTask;

			m_loadingDialogBox.Close();

			// A null Value is treated as a failed download.
			if (downloadTask.Value != null)
			{
				// Write the binary save game file information to disk
				bool success = false;

				// An existing local save is overwritten in place; otherwise a new path is built
				// from the current profile and the cloud save's Type and UniqueID.
				if (localSaveGame != null)
				{
					success = SaveSystemUtils.WriteSaveFileBytes(localSaveGame, downloadTask.Value, cloudSave.Screenshot);
				}
				else
				{
					// A profile must exist before CurrentProfile is used for the path, so a
					// default one is created when there are none. SaveSystem.SaveGameManager is
					// the same manager that Start stored in m_saveGameManager.
					if (SaveSystem.SaveGameManager.CharacterProfileCount == 0)
					{
						SaveSystem.SaveGameManager.CreateDefaultCharacterProfile();
					}

					string filename = SaveSystemUtils.GetSavePath(m_saveGameManager.CurrentProfile, cloudSave.Type, cloudSave.UniqueID);
					success = SaveSystemUtils.WriteSaveFileBytes(filename, downloadTask.Value, cloudSave.Screenshot);
				}

				if (!success)
				{
					// Failed to write the save game to disk
					yield return m_dialogBox.Open("Failed to write save game to the device!", 
					              				  UIDialogBox.ButtonLayout.OK);
				}
			}
			else
			{
				// Failed to download save
				yield return m_dialogBox.Open("Failed to download save game from the cloud!", 
				              				  UIDialogBox.ButtonLayout.OK);
			}

			// The rescan makes the local manager pick up the written file before the lists are
			// rebuilt; it runs even after a failure.
			m_saveGameManager.ScanForSaveGames();
			ClearEntries();
			CreateEntries();
		}

		private IEnumerator DownloadAllSavesAsync()
		{
			bool anyErrors = false;
			m_loadingDialogBox.Open("Downloading save games...");

			for (int i = 0; i < m_cloudSaveGameManager.SaveGameCount; ++i)
			{
				CloudSaveGame cloudSave = m_cloudSaveGameManager.GetSaveGame(i);
				// Only a strictly newer local copy is skipped, so a local save with an equal
				// Timestamp is overwritten by the cloud one.
				SaveGame localSaveGame = m_saveGameManager.GetSaveGame(cloudSave.UniqueID);

				// Skip the internal data file, and the download if a newer version of the save file
				// already exists locally
				if (cloudSave.UniqueID == SaveSystem.CloudStorage.SaveID || (localSaveGame != null && localSaveGame.Timestamp > cloudSave.Timestamp))
				{
					continue;
				}

				AsyncTask<byte[]> downloadTask = m_cloudSaveGameManager.LoadSaveGame(cloudSave);
				yield return downloadTask;

				// Write the binary save game file information to disk
				if (downloadTask.Value != null)
				{
					if (localSaveGame != null)
					{
						if (!SaveSystemUtils.WriteSaveFileBytes(localSaveGame, downloadTask.Value, cloudSave.Screenshot))
						{
							anyErrors = true;
						}
					}
					else
					{
						if (SaveSystem.SaveGameManager.CharacterProfileCount == 0)
						{
							SaveSystem.SaveGameManager.CreateDefaultCharacterProfile();
						}

						string filename = SaveSystemUtils.GetSavePath(m_saveGameManager.CurrentProfile, cloudSave.Type, cloudSave.UniqueID);
						if (!SaveSystemUtils.WriteSaveFileBytes(filename, downloadTask.Value, cloudSave.Screenshot))
						{
							anyErrors = true;
						}
					}
				}
				else
				{
					// A null download counts as an error, and the loop moves on to the next cloud
					// save.
					anyErrors = true;
				}
			}

			// One rescan after all the writes lets the local manager see every new file.
			m_saveGameManager.ScanForSaveGames();
			m_loadingDialogBox.Close();

			if (anyErrors)
			{
				yield return m_dialogBox.Open("Some of save files could not be downloaded!", 
				              				  UIDialogBox.ButtonLayout.OK);
			}

			ClearEntries();
			CreateEntries();
		}

		private IEnumerator DeleteCloudSaveAsync()
		{
			// The confirmation covers both local and cloud deletes; declining ends before any
			// rebuild.
			AsyncTask<bool> confirmTask = m_dialogBox.Open("Are you sure you want to delete the selected save game?", 
			                                               UIDialogBox.ButtonLayout.AcceptAndDecline);
			
			yield return confirmTask;

			if (!confirmTask.Value)
			{
				yield break;
			}

			if (m_selectedEntry.IsCloudSave)
			{
				m_loadingDialogBox.Open("Deleting cloud save...");

				// The ID is the cloud manager index set in CreateEntries, which matches the right
				// slot even when the internal file was hidden before it.
				AsyncTask<bool> deleteTask = m_cloudSaveGameManager.DeleteSaveGame(m_selectedEntry.ID);
				yield return deleteTask;

				m_loadingDialogBox.Close();

				if (!deleteTask.Value)
				{
					yield return m_dialogBox.Open("Failed to delete save game from the cloud!", 
					                              UIDialogBox.ButtonLayout.OK);
				}
			}
			else
			{
				// A local delete runs at once, with no loading box and no failure check.
				m_saveGameManager.DeleteSaveGame(m_selectedEntry.ID);
			}

			ClearEntries();
			CreateEntries();
		}

		private IEnumerator LoadCloudSaveGameManagerAsync()
		{
			yield return null;		// Needed for m_loadingDialogBox.Open

			if (IsConnected)
			{
				m_loadingDialogBox.Open("Fetching list of available cloud saves...");

				AsyncTask<bool> task = m_cloudSaveGameManager.Load();
				yield return task;
				
				m_loadingDialogBox.Close();
				
				// A null task is treated the same as a failed load.
				if (task == null || !task.Value)
				{
					yield return m_dialogBox.Open("Failed to get the available save games from the cloud!",
					                              UIDialogBox.ButtonLayout.OK);
				}
			}
			else
            {
				// Without a connection the cloud list is not loaded, but CreateEntries below still
				// runs.
				yield return m_dialogBox.Open("Save sync is not available! You are not connected to a Google account.", 
				                              UIDialogBox.ButtonLayout.OK);
			}

			// The entries are built on every path, after any yielded error dialog task.
			CreateEntries();
		}

		/// <summary>
		/// Read fresh on each use, so button states reflect the connection at the moment they are
		/// set.
		/// </summary>
		private bool IsConnected
		{
			get { return GooglePlayService.IsConnected;	}
		}

#endregion

		/// <summary>
		/// Unity calls Reset when the component is added or reset in the editor; it fills the
		/// inherited ID with this menu's name.
		/// </summary>
		private void Reset()
		{
			this.ID = "UISaveSyncMenu";
		}
	}
}
