/*
 * Connects a test UI to SaveSystem. Two dropdowns mirror the character profiles and the current
 * profile's save games, and the public methods create, select, delete, save and load through
 * SaveSystem.SaveGameManager. Each method that changes profiles or saves rebuilds the affected
 * dropdown afterwards, and both rebuilds reset the selection to index 0. Dropdown values are
 * passed straight through as profile or save indices, so the option order must match
 * SaveGameManager's order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Beldavik.Saving;
using UnityEngine.Events;

namespace Beldavik.Tests
{
    public class UISaveGameTest : MonoBehaviour
    {
        // Saved game data dropdown.
        public Dropdown saveDropdown;
        public InputField saveGameName;

        // Character profile dropdown.
        public Dropdown profileDropdown;
        public InputField profileName;
        
        // Unity events.
        public UnityEvent onCreateNewGame;

        // Unity event functions
        //-------------------------

        private void Awake()
        {
            // Profile 0 is selected before the dropdowns are filled, so the save list shows that
            // profile's games. The new-game event fires only after both lists are built.
            SaveSystem.SaveGameManager.ChangeCharacterProfile(0);
            RefreshProfileDropdown();
            RefreshSaveGameDropdown();
            CreateNewGame();
        }

        // Class member functions
        //-------------------------

        public void CreateNewCharacterProfile()
        {
            // An empty name is ignored, so no profile is created.
            if(!string.IsNullOrEmpty(profileName.text))
            {
                SaveSystem.SaveGameManager.CreateNewCharacterProfile(profileName.text);
                // The new profile is taken to be the last one, so Count - 1 selects it.
                SaveSystem.SaveGameManager.ChangeCharacterProfile(SaveSystem.SaveGameManager.CharacterProfileCount - 1);

                RefreshProfileDropdown();
                RefreshSaveGameDropdown();

                // This is set after the refresh because RefreshProfileDropdown resets the
                // selection to 0.
                profileDropdown.value = SaveSystem.SaveGameManager.CharacterProfileCount - 1;

                profileName.text = string.Empty;
            }
        }

        public void LoadCharacterProfile()
        {
            SaveSystem.SaveGameManager.ChangeCharacterProfile(profileDropdown.value);
            RefreshSaveGameDropdown();
        }

        public void DeleteCharacterProfile()
        {
            // A null profile for the selected index makes the whole method do nothing.
            CharacterProfile profile = SaveSystem.SaveGameManager.GetCharacterProfile(profileDropdown.value);
            if(profile != null)
            {
                // ReferenceEquals checks identity; deleting the active profile falls back to
                // profile 0 so a current profile is still selected.
                if(ReferenceEquals(profile, SaveSystem.SaveGameManager.CurrentProfile))
                {
                    SaveSystem.SaveGameManager.DeleteCharacterProfile(profileDropdown.value);
                    SaveSystem.SaveGameManager.ChangeCharacterProfile(0);
                }
                else
                {
                    SaveSystem.SaveGameManager.DeleteCharacterProfile(profileDropdown.value);
                }

                RefreshProfileDropdown();
                RefreshSaveGameDropdown();
            }
        }

        public void CreateNewGame()
        {
            onCreateNewGame.Invoke();
        }

        public void SaveNewGame()
        {
            // An empty name is ignored; otherwise the game is saved under that title and the field
            // is cleared.
            if(!string.IsNullOrEmpty(saveGameName.text))
            {
                SaveSystem.SaveGame(saveGameName.text);
                saveGameName.text = string.Empty;
                RefreshSaveGameDropdown();
            }
        }

        public void SaveExistingGame()
        {
            // With no options, the dropdown value points at nothing, so saving is skipped.
            if(saveDropdown.options.Count > 0)
            {
                SaveGame saveGame = SaveSystem.SaveGameManager.GetSaveGame(saveDropdown.value);
                if(saveGame != null)
                {
                    // Writes again into the chosen existing save, then rebuilds the list, since
                    // sorting by date may move it.
                    SaveSystem.SaveGame(saveGame);
                    RefreshSaveGameDropdown();
                }
            }
        }

        public void QuickSave()
        {
            SaveSystem.QuickSave();
            RefreshSaveGameDropdown();
        }

        public void AutoSave()
        {
            SaveSystem.AutoSave();
            RefreshSaveGameDropdown();
        }

        /// <summary>
        /// Loads the save chosen in the dropdown; the dropdowns are not rebuilt here.
        /// </summary>
        public void LoadSaveGame()
        {
            if(saveDropdown.options.Count > 0)
            {
                SaveGame saveGame = SaveSystem.SaveGameManager.GetSaveGame(saveDropdown.value);
                if (saveGame != null)
                {
                    SaveSystem.LoadGame(saveGame);
                }
            }
        }

        public void DeleteSaveGame()
        {
            if(saveDropdown.options.Count > 0)
            {
                // Deletes by dropdown index, which matches the manager's index only because the
                // list was sorted when the dropdown was built.
                SaveSystem.SaveGameManager.DeleteSaveGame(saveDropdown.value);
                RefreshSaveGameDropdown();
            }
        }

        // Helper functions
        //-------------------------

        private void RefreshProfileDropdown()
        {
            List<string> titles = new List<string>();
            for(int i = 0; i < SaveSystem.SaveGameManager.CharacterProfileCount; ++i)
            {
                CharacterProfile profile = SaveSystem.SaveGameManager.GetCharacterProfile(i);
                // Each index below CharacterProfileCount must return a profile, since Title is
                // read without a null check.
                titles.Add(profile.Title);
            }

            profileDropdown.ClearOptions();
            profileDropdown.AddOptions(titles);
            profileDropdown.value = 0;
        }

        private void RefreshSaveGameDropdown()
        {
            List<string> titles = new List<string>();
            // Sorting before reading makes each option's position equal to the save index that the
            // other methods pass back.
            SaveSystem.SaveGameManager.SortSaveGamesByDate();
            for(int i = 0; i < SaveSystem.SaveGameManager.SaveGameCount; ++i)
            {
                SaveGame saveGame = SaveSystem.SaveGameManager.GetSaveGame(i);
                // A save titled Before boss appears as "Before boss - " followed by its
                // Timestamp's string form.
                titles.Add(string.Format("{0} - {1}", saveGame.Title, saveGame.Timestamp));
            }

            saveDropdown.ClearOptions();
            saveDropdown.AddOptions(titles);
            saveDropdown.value = 0;
        }
    }
}
