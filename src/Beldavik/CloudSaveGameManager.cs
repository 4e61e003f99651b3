/*
 * Keeps a local list of cloud saves in step with Google Play saved-game snapshots. Load fetches
 * the snapshot metadata, downloads each cover image and rebuilds the list newest first, while
 * AddSaveGame, LoadSaveGame and DeleteSaveGame each send one snapshot request. All operations
 * share one active task, so only one can run at a time, and any other call returns null until it
 * finishes. Each request subscribes a one-shot handler on GooglePlaySavedGamesManager that
 * unsubscribes itself, and snapshot conflicts are settled by keeping the newer snapshot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Beldavik.Saving; 

namespace Beldavik
{
    public class CloudSaveGameManager : ICloudSaveGameManager
    {
        List<CloudSaveGame> m_saveGames;
        /// <summary>
        /// The one outstanding operation; its generic type, bool or byte[], must match the
        /// OnFinishActiveTask overload its handler calls.
        /// </summary>
        IAsyncTask m_activeAsyncTask;
        /// <summary>
        /// Reused 256x256 texture that receives each screenshot before upload; destroyed in
        /// Dispose.
        /// </summary>
        Texture2D m_tempTexture;
        /// <summary>
        /// The save being added or deleted, held between the request and its callback and cleared
        /// afterwards.
        /// </summary>
        CloudSaveGame m_tempSaveGame;

        public CloudSaveGameManager()
        {
            m_saveGames = new List<CloudSaveGame>();
            m_tempTexture = new Texture2D(256, 256);
            IsLoaded = false;
            // Stays subscribed for the whole life of the manager, unlike the per-request handlers;
            // Dispose removes it.
            GooglePlaySavedGamesManager.ActionConflict += OnSaveGameActionConflict;
        }

        public bool IsLoaded
        { get; private set; }

        public int SaveGameCount
        {
            get
            {
                return m_saveGames.Count;
            }
        }

        public void Dispose()
        {
            GooglePlaySavedGamesManager.ActionConflict -= OnSaveGameActionConflict;
            if (m_tempTexture != null)
            {
                Object.Destroy(m_tempTexture);
            }
        }

        public CloudSaveGame GetSaveGame(int index)
        {
            return m_saveGames[index];
        }

        public CloudSaveGame GetSaveGame(string uniqueID)
        {
            // Returns null when no save in the list has that ID.
            return m_saveGames.Find(arg => arg.UniqueID == uniqueID);
        }

        public AsyncTask<bool> AddSaveGame(CloudSaveGame saveGame, byte[] binaryData)
        { 
            if (m_activeAsyncTask == null)
            {
                m_activeAsyncTask = new AsyncTask<bool>();
                m_tempSaveGame = saveGame;

                string gameSaveDescription = CloudSaveGame.GenerateDescription(saveGame);

                SaveSystemUtils.ConvertByteArrayToTexture2D(saveGame.Screenshot, m_tempTexture);
                GooglePlaySavedGamesManager.ActionGameSaveResult += HandleGameSaveResult;
                // The snapshot is named after the save's UniqueID, which is how LoadSaveGame and
                // DeleteSaveGame find it again.
                GooglePlaySavedGamesManager.Instance.CreateNewSnapshot(saveGame.UniqueID, gameSaveDescription, m_tempTexture, binaryData, 0L);

                return m_activeAsyncTask as AsyncTask<bool>;
            }
            return null;
        }

        void HandleGameSaveResult(GP_SpanshotLoadResult result)
        {
            GooglePlaySavedGamesManager.ActionGameSaveResult -= HandleGameSaveResult;
            if (result.IsSucceeded)
            {
                // CloudSaveGame does not override Equals, so this checks for the same object;
                // saving that object again updates the snapshot without adding a second entry.
                if (!m_saveGames.Contains(m_tempSaveGame))
                {
                    m_saveGames.Add(m_tempSaveGame);
                }
                OnFinishActiveTask(true);
            }
            else
            {
                OnFinishActiveTask(false);
            }
            m_tempSaveGame = null;
        }

        public AsyncTask<byte[]> LoadSaveGame(CloudSaveGame saveGame)
        { 
            if (m_activeAsyncTask == null)
            {
                m_activeAsyncTask = new AsyncTask<byte[]>();

                GooglePlaySavedGamesManager.ActionGameSaveLoaded += HandleGameSaveLoaded;
                GooglePlaySavedGamesManager.Instance.LoadSpanshotByName(saveGame.UniqueID);
                 
                return m_activeAsyncTask as AsyncTask<byte[]>;
            }
            return null;
        }

        void HandleGameSaveLoaded(GP_SpanshotLoadResult result)
        {
            GooglePlaySavedGamesManager.ActionGameSaveLoaded -= HandleGameSaveLoaded;
            if (result.IsSucceeded)
            {
                OnFinishActiveTask(result.Snapshot.bytes);
            }
            else
            {
                // A failed load completes with null data rather than an error; the cast selects
                // the byte[] overload.
                OnFinishActiveTask((byte[])null);
            }
        }

        public AsyncTask<bool> DeleteSaveGame(int index)
        { 
            if (m_activeAsyncTask == null)
            {
                m_activeAsyncTask = new AsyncTask<bool>();

                // The index must be valid for the current list.
                m_tempSaveGame = m_saveGames[index];
                GooglePlaySavedGamesManager.ActionGameSaveRemoved += HandleGameSaveRemoved;
                GooglePlaySavedGamesManager.Instance.DeleteSpanshotByName(m_tempSaveGame.UniqueID);
                 
                return m_activeAsyncTask as AsyncTask<bool>;
            }
            return null;
        }

        void HandleGameSaveRemoved(GP_DeleteSnapshotResult result)
        {
            GooglePlaySavedGamesManager.ActionGameSaveRemoved -= HandleGameSaveRemoved;
            if (result.IsSucceeded)
            {
                m_saveGames.Remove(m_tempSaveGame); 
                OnFinishActiveTask(true);
            }
            else
            {
                OnFinishActiveTask(false);
            }
            m_tempSaveGame = null;
        }

        public AsyncTask<bool> Load()
        {
            if (m_activeAsyncTask == null)
            {
                m_activeAsyncTask = new AsyncTask<bool>();

                GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded += OnAvailableGameSavesLoaded;
                GooglePlaySavedGamesManager.Instance.LoadAvailableSavedGames();

                return m_activeAsyncTask as AsyncTask<bool>;
            }
            return null;
        }

        /// <summary>
        /// Clears only the local list; no snapshots are touched.
        /// </summary>
        public void Unload()
        {
            m_saveGames.Clear();
            IsLoaded = false;
        }

        void OnAvailableGameSavesLoaded(GooglePlayResult result)
        {
            GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded -= OnAvailableGameSavesLoaded;
            if (result.IsSucceeded)
            {
                // Processing continues in a coroutine because each cover image has to be
                // downloaded.
                TaskManager.StartTask(ProcessAvailableSaveGamesAsync());
            }
            else
            {
                m_saveGames.Clear();
                IsLoaded = false;
                OnFinishActiveTask(false);
            }
        }

        IEnumerator ProcessAvailableSaveGamesAsync()
        {
            m_saveGames.Clear();
            // Cover images are downloaded one after another, each awaited before its save is
            // built.
            foreach (GP_SnapshotMeta meta in GooglePlaySavedGamesManager.Instance.AvailableGameSaves)
            {
                WWW screenshotLoader = new WWW(meta.CoverImageUrl);
                yield return screenshotLoader;

                CloudSaveGame saveGame = new CloudSaveGame();
                // The snapshot title is the save's UniqueID, the same name AddSaveGame gave the
                // snapshot.
                saveGame.UniqueID = meta.Title;
                saveGame.Screenshot = screenshotLoader.bytes;
                CloudSaveGame.ParseDescription(meta.Description, saveGame);
                m_saveGames.Add(saveGame);
                screenshotLoader.Dispose();
            }
             
            // IsLoaded becomes true only after every entry is built.
            IsLoaded = true;
            SortByDate();
            OnFinishActiveTask(true);
        }

        public void SortByDate()
        {
            // Negating CompareTo sorts newest first.
            m_saveGames.Sort((CloudSaveGame a, CloudSaveGame b) => { return a.CompareTo(b) * -1; });
        }

        void OnSaveGameActionConflict(GP_SnapshotConflict result)
        {
            GP_Snapshot localSnapshot = result.Snapshot;
            GP_Snapshot conflictingSnapshot = result.ConflictingSnapshot;
            GP_Snapshot resolvedSnapshot = localSnapshot;

            // Keeps the snapshot with the later last-modified time; on a tie the local snapshot
            // wins.
            if (localSnapshot.meta.LastModifiedTimestamp < conflictingSnapshot.meta.LastModifiedTimestamp)
            {
                resolvedSnapshot = conflictingSnapshot;
            }

            result.Resolve(resolvedSnapshot);
        }

        void OnFinishActiveTask(bool success)
        {
            AsyncTask<bool> asyncJob = m_activeAsyncTask as AsyncTask<bool>;
            asyncJob.Finish(success);
            m_activeAsyncTask = null;
        }

        void OnFinishActiveTask(byte[] data)
        {
            AsyncTask<byte[]> asyncJob = m_activeAsyncTask as AsyncTask<byte[]>;
            asyncJob.Finish(data);
            m_activeAsyncTask = null;
        }
    }
}
