/*
 * Save screen that lists one empty slot followed by every manual save, lets the player pick a row,
 * and then creates, overwrites or deletes a save after confirmation. Rows come from a pool of
 * UISaveGameEntry objects, are rebuilt from SaveSystem.SaveGameManager on entering the screen and
 * after each save or delete, and go back to the pool on exit. Selecting a row shows its play time
 * and screenshot and sets which buttons are usable. The save, overwrite and delete flows run as
 * coroutines that wait on the dialog box and name popup tasks before touching the save system.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Beldavik.Saving;

namespace Beldavik.UI {

    public class UISaveGameMenu : MenuState {

        [Header("Parameters")]
        [SerializeField] private UIDialogBox m_dialogBox = null;
        [SerializeField] private UISaveNamePopup m_saveNamePopup = null;
        [SerializeField] private ScrollRect m_entryScrollView = null;
        [SerializeField] private Button m_saveButton = null;
        [SerializeField] private Button m_deleteButton = null;
        [SerializeField] private Image m_saveSnapshotImage = null;
        [SerializeField] private Text m_timePlayedLabel = null;
        [SerializeField] private GameObject m_saveEntryTemplate = null;
        [SerializeField] private Transform m_saveEntryRoot = null;

        [Header("Transitions")]
        [SerializeField] private UnityEvent m_onGoBack = null;

        /// <summary>
        /// Currently highlighted row, or null; the save and delete buttons are enabled only while
        /// this is set.
        /// </summary>
        private UISaveGameEntry m_selectedEntry;
        /// <summary>
        /// One texture holder reused for every screenshot preview and destroyed with the menu.
        /// </summary>
        private UITexture m_saveSnapshot;

        private Pool<UISaveGameEntry> m_saveGameEntryPool;

        /// <summary>
        /// The empty slot starts a new save; any other row asks to overwrite that save.
        /// </summary>
        public void SaveGame() {
            if (m_selectedEntry != null) {
                if (m_selectedEntry.IsEmpty)
                    StartCoroutine(CreateNewSaveFile());
                else
                    StartCoroutine(OverwriteExistingSaveFile());
            }
        }

        public void DeleteSaveGame() {
            if (m_selectedEntry != null && !m_selectedEntry.IsEmpty)
                StartCoroutine(DeleteSaveFile());
        }

        public void GoBack() {
            m_onGoBack.Invoke();
        }

        public override void OnEnter() {
            base.OnEnter();
            UpdateEntries();
        }

        public override void OnExit() {
            base.OnExit();
            ClearEntries();
        }

        private void Start() {
            m_saveSnapshotImage.enabled = false;
            m_timePlayedLabel.transform.parent.gameObject.SetActive(false);

            m_saveSnapshot = new UITexture();

            m_saveGameEntryPool = new Pool<UISaveGameEntry>(m_saveEntryTemplate);
        }

        private void OnDestroy() {
            m_saveSnapshot.Destroy();
        }

        /// <summary>
        /// Sorting happens before the rows are built, so each entry's ID is the save's index in the
        /// sorted manager list, which DeleteSaveFile later passes back to the manager. Only manual
        /// saves get a row, so IDs can skip the indices of other save types.
        /// </summary>
        private void UpdateEntries() {
            SaveSystem.SaveGameManager.SortSaveGamesByDate();
            ClearEntries();

            // The empty slot always comes first, and its ID is not assigned here.
            CreateEntry(null);
            for (int i = 0; i < SaveSystem.SaveGameManager.SaveGameCount; i++) {
                var saveGame = SaveSystem.SaveGameManager.GetSaveGame(i);
                if (saveGame.Type == SaveGameType.ManualSave) {
                    var entry = CreateEntry(saveGame);
                    entry.ID = i;
                }
            }

            m_saveButton.interactable = false;
            m_deleteButton.interactable = false;
            m_selectedEntry = null;
        }

        private UISaveGameEntry CreateEntry(SaveGame saveGame) {
            var entry = m_saveGameEntryPool.GetObject();
            entry.transform.SetParent(m_saveEntryRoot, false);
            entry.transform.SetAsLastSibling();
            entry.SetSaveGame(saveGame);
            // Subscribed on each creation and removed in ClearEntries, so a reused pooled row
            // carries one handler, not one per rebuild.
            entry.Clicked += HandleSaveGameEntrySelected;
            return entry;
        }

        private void ClearEntries() {
            DeselectCurrentEntry();
            // Unsubscribing before freeing keeps a reused row from calling this handler twice.
            m_saveGameEntryPool.ForEachActiveObject(entry => entry.Clicked -= HandleSaveGameEntrySelected);
            m_saveGameEntryPool.FreeAllObjects();
            m_selectedEntry = null;

            m_saveButton.interactable = false;
            m_deleteButton.interactable = false;
            m_saveSnapshotImage.enabled = false;
            m_timePlayedLabel.transform.parent.gameObject.SetActive(false);
        }

        private void HandleSaveGameEntrySelected(UISaveGameEntry entry) {
            DeselectCurrentEntry();

            if (!entry.IsEmpty) {
                // The preview needs the concrete SaveGame for TimePlayed and ScreenshotPath.
                var gameSaveInfo = entry.SaveGame as SaveGame;
                var timeSpan = TimeSpan.FromSeconds(gameSaveInfo.TimePlayed);
                m_timePlayedLabel.transform.parent.gameObject.SetActive(true);
                // Hours count whole days too, and nothing is zero-padded, so 90061 seconds shows
                // as "25:1:1".
                m_timePlayedLabel.text = string.Format("Time Played: {0}:{1}:{2}",
                    (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
                LoadSaveSnapshot(gameSaveInfo);
            }
            else {
                m_saveSnapshotImage.enabled = false;
                m_timePlayedLabel.transform.parent.gameObject.SetActive(false);
            }

            m_selectedEntry = entry;
            m_selectedEntry.OnSelected();

            // Any row, including the empty slot, can be saved into; only a filled row can be
            // deleted.
            m_saveButton.interactable = true;
            m_deleteButton.interactable = !entry.IsEmpty;
        }

        private void DeselectCurrentEntry() {
            if (m_selectedEntry != null) {
                m_selectedEntry.OnDeselected();
                m_selectedEntry = null;

                m_saveButton.interactable = false;
                m_deleteButton.interactable = false;
                m_saveSnapshotImage.enabled = false;
                m_timePlayedLabel.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The image stays hidden when the screenshot yields no sprite.
        /// </summary>
        private void LoadSaveSnapshot(SaveGame saveGame) {
            m_saveSnapshot.Load(SaveSystemUtils.LoadScreenshot(saveGame.ScreenshotPath));
            m_saveSnapshotImage.sprite = m_saveSnapshot.Sprite;
            m_saveSnapshotImage.enabled = (m_saveSnapshotImage.sprite != null);
        }

        /// <summary>
        /// Waits on the name popup; declining leaves the save list unchanged.
        /// </summary>
        private IEnumerator CreateNewSaveFile() {
            var confirmSaveNameTask = m_saveNamePopup.Open();
            yield return confirmSaveNameTask;

            if (confirmSaveNameTask.Abort)
                yield break;

            SaveSystem.SaveGame(confirmSaveNameTask.SaveName);
            UpdateEntries();
        }

        /// <summary>
        /// Two confirmations in a row: the overwrite dialog, then the name popup prefilled with the
        /// existing title, stopping at either refusal. The existing save object is passed so that
        /// it is overwritten instead of a new save being created.
        /// </summary>
        private IEnumerator OverwriteExistingSaveFile() {
            var overwriteTask = m_dialogBox.Open("Are you sure you want to overwrite the selected save game?",
                UIDialogBox.ButtonLayout.AcceptAndDecline);
            yield return overwriteTask;

            if (!overwriteTask.Value)
                yield break;

            var confirmSaveNameTask = m_saveNamePopup.Open(m_selectedEntry.SaveGame.Title);
            yield return confirmSaveNameTask;
            
            if (confirmSaveNameTask.Abort)
                yield break;

            SaveSystem.SaveGame(m_selectedEntry.SaveGame as SaveGame, confirmSaveNameTask.SaveName);
            UpdateEntries();
        }
        
        private IEnumerator DeleteSaveFile() {
            var deleteTask = m_dialogBox.Open("Are you sure you want to delete the selected save game?",
                UIDialogBox.ButtonLayout.AcceptAndDecline);
            yield return deleteTask;

            if (!deleteTask.Value)
                yield break;

            // The entry's ID is the manager index from the last UpdateEntries; rebuilding right
            // after keeps the remaining IDs in line with the shifted indices.
            SaveSystem.SaveGameManager.DeleteSaveGame(m_selectedEntry.ID);
            UpdateEntries();
        }

        private void Reset() {
            ID = "UISaveGameMenu";
        }

    }

}
