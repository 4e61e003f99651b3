/*
 * Load-game screen state that lists every save game as a pooled entry, lets one be selected to
 * preview its screenshot and play time, and loads or deletes it. OnEnter rebuilds the list sorted
 * by date and OnExit returns all entries to the pool. Entries report clicks through their Clicked
 * event, which is attached on creation and detached before each clear so a reused entry is not
 * subscribed twice. The Load and Delete buttons, snapshot image and time label are enabled only
 * while a non-empty entry is held in m_selectedEntry. Deleting asks for confirmation through the
 * dialog box and then rebuilds the list.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Beldavik.Saving;
using Beldavik.SceneManagement;

namespace Beldavik.UI
{
    public class UILoadGameMenu : MenuState
    {
        #region Public Methods
        public void LoadSaveGame()
        {
            // Does nothing when nothing is selected or the selected entry is empty.
            if (m_selectedEntry != null && !m_selectedEntry.IsEmpty)
            {
                SaveSystem.LoadGame(m_selectedEntry.SaveGame as SaveGame);
            }
        }

        public void DeleteSaveGame()
        {
            if (m_selectedEntry != null && !m_selectedEntry.IsEmpty)
            {
                // Runs as a coroutine because it has to wait for the confirmation dialog.
                StartCoroutine(DeleteSaveFile());
            }
        }

        public void GoBack()
        {
            m_onGoBack.Invoke();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Reset UI.
            UpdateEntries();
            // Scrolled back to the first entry each time the screen opens.
            m_entryScrollView.verticalNormalizedPosition = 1f;
        }

        public override void OnExit()
        {
            base.OnExit();

            // Clear entries.
            ClearEntries();
        }
        #endregion

        #region Unity Methods
        private void Start()
        {
            // Snapshot and play-time label stay hidden until a selection is made; the label's
            // parent is toggled so its whole container hides with it.
            m_saveSnapshotImage.enabled = false;
            m_timePlayedLabel.transform.parent.gameObject.SetActive(false);
            // A single UITexture is reused for every previewed screenshot and released in
            // OnDestroy.
            m_saveSnapshot          = new UITexture();
            m_saveGameEntryPool     = new Pool<UISaveGameEntry>(m_saveEntryTemplate);
        }

        private void OnDestroy()
        {
            m_saveSnapshot.Destroy();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Refreshes the shown save game entries.
        /// </summary>
        private void UpdateEntries()
        {
            // Sort save games by date.
            SaveSystem.SaveGameManager.SortSaveGamesByDate();

            // Reset entries.
            ClearEntries();

            // Create an entry for each save game.
            for (int i = 0; i < SaveSystem.SaveGameManager.SaveGameCount; i++)
            {
                // Obtain save game.
                SaveGame saveGame = SaveSystem.SaveGameManager.GetSaveGame(i);
                
                // Create entry for the save game.
                var entry = CreateEntry(saveGame);
                // ID is the entry's index in the date-sorted list at build time and is what
                // DeleteSaveFile passes to DeleteSaveGame, so IDs hold only until the list
                // changes; that is why the list is rebuilt after each deletion.
                entry.ID = i;
            }

            // Disable controls.
            m_loadButton.interactable   = false;
            m_deleteButton.interactable = false;

            // Deselect.
            m_selectedEntry = null;
        }

        /// <summary>
        /// Creates a UISaveGameEntry.
        /// </summary>
        /// <param name="saveGame">Save game correspnoding to the entry.</param>
        private UISaveGameEntry CreateEntry(SaveGame saveGame)
        {
            var entry = m_saveGameEntryPool.GetObject();
            // worldPositionStays false keeps the template's local layout under the root.
            entry.transform.SetParent(m_saveEntryRoot, false);
            // Appending in loop order keeps the on-screen order the same as the sorted save list.
            entry.transform.SetAsLastSibling();

            // Configure.
            entry.SetSaveGame(saveGame);
            // Detached again in ClearEntries before the entry goes back to the pool.
            entry.Clicked += HandleSaveGameEntrySelected;

            return entry;
        }

        /// <summary>
        /// Clears any existing save game entries.
        /// </summary>
        private void ClearEntries()
        {
            // Deselecting first lets the previous entry run OnDeselected before it returns to the
            // pool.
            DeselectCurrentEntry();

            m_saveGameEntryPool.ForEachActiveObject(entry =>
            {
                // Handlers are removed before FreeAllObjects so an entry handed out again is not
                // subscribed twice.
                entry.Clicked -= HandleSaveGameEntrySelected;
            });
            m_saveGameEntryPool.FreeAllObjects();

            // Deselect.
            m_selectedEntry = null;

            // Disable controls.
            m_loadButton.interactable   = false;
            m_deleteButton.interactable = false;
            m_saveSnapshotImage.enabled = false;

            // Disable time played field.
            m_timePlayedLabel.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Called when a save game entry has been clicked.
        /// </summary>
        /// <param name="entry">The entry which was clicked.</param>
        private void HandleSaveGameEntrySelected(UISaveGameEntry entry)
        {
            // Deselect current entry.
            DeselectCurrentEntry();

            // Clicking an empty entry leaves nothing selected and hides the details.
            if (!entry.IsEmpty)
            {
                // Obtain save game data.
                SaveGame saveGame = entry.SaveGame as SaveGame;

                // Convert seconds to time span.
                TimeSpan time = TimeSpan.FromSeconds(saveGame.TimePlayed);

                // Select entry.
                m_selectedEntry = entry;
                m_selectedEntry.OnSelected();
                
                // Enable controls.
                m_loadButton.interactable                 = true;
                m_deleteButton.interactable               = true;
                // The label shows whole hours, minutes and seconds without padding: 3725 seconds
                // gives Time Played: 1:2:5, and 90000 seconds gives 25:0:0.
                m_timePlayedLabel.transform.parent.gameObject.SetActive(true);

                // Display time played with proper format.
                m_timePlayedLabel.text = string.Format("Time Played: {0}:{1}:{2}", (int)time.TotalHours, time.Minutes, time.Seconds);

                // Load snapshot.
                LoadSaveSnapshot(saveGame);
            }
            else
            {
                // Disable controls.
                m_loadButton.interactable               = false;
                m_deleteButton.interactable             = false;
                m_saveSnapshotImage.enabled             = false;
                m_timePlayedLabel.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Deselects the currently selected entry.
        /// </summary>
        private void DeselectCurrentEntry()
        {
            if (m_selectedEntry != null)
            {
                // The old entry's look is reset before the reference is dropped.
                m_selectedEntry.OnDeselected();
                m_selectedEntry = null;

                // Disable controls.
                m_loadButton.interactable = false;
                m_deleteButton.interactable = false;
                m_saveSnapshotImage.enabled = false;

                // Disable time played field.
                m_timePlayedLabel.transform.parent.gameObject.SetActive(false);
            }
        }

        private void LoadSaveSnapshot(SaveGame saveGame)
        {
            // Loading into the shared UITexture replaces whatever preview was shown before.
            m_saveSnapshot.Load(SaveSystemUtils.LoadScreenshot(saveGame.ScreenshotPath));
            m_saveSnapshotImage.sprite  = m_saveSnapshot.Sprite;
            // The image stays hidden when no sprite could be made from the screenshot.
            m_saveSnapshotImage.enabled = m_saveSnapshotImage.sprite != null;
        }
        #endregion

        #region Coroutines
        private IEnumerator DeleteSaveFile()
        {
            // Open prompt.
            AsyncTask<bool> task = m_dialogBox.Open("Are you sure you want to delete the selected save game?", UIDialogBox.ButtonLayout.AcceptAndDecline);
            // The coroutine waits on the dialog's task until a button is clicked.
            yield return task;
            // Declining ends the coroutine with the save left in place.
            if (!task.Value) { yield break; }

            // Delete.
            SaveSystem.SaveGameManager.DeleteSaveGame(m_selectedEntry.ID);

            // Update entries.
            UpdateEntries();
        }
        #endregion

        #region Editor Methods
        private void Reset()
        {
            ID = "UILoadGameMenu";
        }
        #endregion

        #region Inspector Methods
        [Header("Parameters")]
        [SerializeField] private UIDialogBox                            m_dialogBox         = null;
        [SerializeField] private ScrollRect                             m_entryScrollView   = null;
        [SerializeField] private Button                                 m_loadButton        = null;
        [SerializeField] private Button                                 m_deleteButton      = null;
        [SerializeField] private Image                                  m_saveSnapshotImage = null;
        [SerializeField] private Text                                   m_timePlayedLabel   = null;
        [SerializeField] private GameObject                             m_saveEntryTemplate = null;
        [SerializeField] private Transform                              m_saveEntryRoot     = null;

        [Header("Transitions")]
        [SerializeField] private UnityEvent                             m_onGoBack          = new UnityEvent();
        #endregion

        #region Members
        /// <summary>
        /// Null when nothing is selected; it is only ever set to a non-empty entry.
        /// </summary>
        private UISaveGameEntry                                         m_selectedEntry     = null;
        private UITexture                                               m_saveSnapshot      = null;
        private Pool<UISaveGameEntry>                                   m_saveGameEntryPool = null;
        #endregion
    }
}
