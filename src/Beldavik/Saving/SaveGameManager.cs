using UnityEngine;
using System.Collections.Generic;

namespace Beldavik.Saving
{
    /// <summary>
    /// Responsible for organizing and tracking all known save games. Also serves
    /// as the intermediary between game code and save game serialization. This
    /// class also handles the higher level aspects of save game files, such as
    /// organizing character profiles and the save games associated with each
    /// character.
    /// </summary>
    public class SaveGameManager
    {
        /// <summary>
        /// List of all known character profiles.
        /// </summary>
        private List<CharacterProfile> m_characterProfiles;

        /// <summary>
        /// List of all known save games - will only include save games for the current profile.
        /// </summary>
        private List<SaveGame> m_saveGames;

        /// <summary>
        /// Currently selected character profile.
        /// </summary>
        private CharacterProfile m_currentProfile;

        ///<summary>
        /// Serialization system being used.
        /// </summary>
        private DataSerializer m_serializer;

        /// <summary>
        /// Where the save game should be stored? (Local or Cloud?)
        /// </summary>
        private SaveLocation m_saveLocation;

        public SaveGameManager(SaveLocation saveLocation, DataSerializer serializer)
        {
            m_saveGames = new List<SaveGame>();
            m_characterProfiles = new List<CharacterProfile>();
            m_serializer = serializer;
            m_saveLocation = saveLocation;
            m_currentProfile = null;

            // Makes sure the root save folder exists before any profile scan or save is attempted.
            SaveSystemUtils.CreateDirectory(SaveSystemUtils.GetSaveFolder(m_saveLocation));
        }

        /// <summary>
        /// The total number of save games known to the save game manager.
        /// </summary>
        public int SaveGameCount
        {
            get { return m_saveGames.Count; }
        }

        /// <summary>
        /// The total number of character profiles known to the save game manager.
        /// </summary>
        public int CharacterProfileCount
        {
            get { return m_characterProfiles.Count; }
        }

        /// <summary>
        /// The currently selected character profile.
        /// </summary>
        public CharacterProfile CurrentProfile
        {
            get { return m_currentProfile; }
        }

        /// <summary>
        /// Gets a given save game by index.
        /// </summary>
        /// <param name="index">
        /// The index of a save game. Given the return values of save game comparers,
        /// which use numbers to represent various aspects of save games, the most
        /// logical usage is as follows:
        /// 
        /// Index 0: Autosave
        /// Indices 1-N: Checkpoint saves
        /// Indices N+1-N+M: Manual saves; where N is the total number of checkpoint
        /// saves, and M is the total number of manual saves.
        /// </param>
        /// <returns>SaveGame at the specified index or null if no such save game exists.</returns>
        public SaveGame GetSaveGame(int index)
        {
            // Indices follow the current sort order, so they are valid only until the next sort,
            // scan, or delete.
            if (index >= 0 && index < m_saveGames.Count)
            {
                return m_saveGames[index];
            }
            return null;
        }

        /// <summary>
        /// Gets a given save game by its unique id.
        /// </summary>
        /// <param name="uniqueID">Unique id of a save game.</param>
        /// <returns>SaveGame with the specified unique id or null if no such save game exists.</returns>
        public SaveGame GetSaveGame(string uniqueID)
        {
            // Searches only the current profile's saves, so an ID belonging to another profile
            // returns null.
            return m_saveGames.Find(arg => arg.UniqueID == uniqueID);
        }

        /// <summary>
        /// Gets a given save game by its file path.
        /// </summary>
        /// <param name="path">File path of a save game.</param>
        /// <returns>SaveGame with the specified file path or null if no such save game exists.</returns>
        public SaveGame GetSaveGameByPath(string path)
        {
            return m_saveGames.Find(sg => sg.SavePath == path);
        }

        /// <summary>
        /// Gets the newest <see cref="SaveGame"/> among the known save games
        /// for the current char profile.
        /// </summary>
        /// <returns>SaveGame with the newest timestamp</returns>
        public SaveGame GetNewestSaveGame()
        {
            SaveGame newest = null;

            for (int i = 0; i < m_saveGames.Count; i++)
            {
                // A linear scan that does not rely on the list being sorted; when timestamps tie,
                // the earlier entry is kept.
                if (newest == null || m_saveGames[i].Timestamp > newest.Timestamp)
                {
                    newest = m_saveGames[i];
                }
            }

            return newest;
        }

        /// <summary>
        /// Gets the newest <see cref="SaveGame"/> among the known save games
        /// for the current char profile, based on a given <see cref="SaveGameType"/>.
        /// </summary>
        /// <param name="type">Type of save game to retrieve (<see cref="SaveGameType"/>)</param>
        /// <returns>SaveGame with the newest timestamp</returns>
        public SaveGame GetNewestSaveGame(SaveGameType type)
        {
            SaveGame newest = null;

            for (int i = 0; i < m_saveGames.Count; i++)
            {
                if (m_saveGames[i].Type == type)
                {
                    if (newest == null || m_saveGames[i].Timestamp > newest.Timestamp)
                    {
                        newest = m_saveGames[i];
                    }
                }
            }

            return newest;
        }

        /// <summary>
        /// Gets a given character profile by index.
        /// </summary>
        /// <param name="index">Index of a character profile. Note: Character profiles don't sort.</param>
        /// <returns>CharacterProfile at the specified index or null if no such profile exists.</returns>
        public CharacterProfile GetCharacterProfile(int index)
        {
            if (index >= 0 && index < m_characterProfiles.Count)
            {
                return m_characterProfiles[index];
            }
            return null;
        }

        /// <summary>
        /// Gets a given character profile by its unique ID.
        /// </summary>
        /// <param name="uniqueID">Unique id of a character profile.</param>
        /// <returns>CharacterProfile with the specified unique id or null if no such profile exists.</returns>
        public CharacterProfile GetCharacterProfile(string uniqueID)
        {
            return m_characterProfiles.Find(profile => (profile.UniqueID == uniqueID));
        }

        /// <summary>
        /// Changes the currently selected character profile
        /// </summary>
        /// <param name="index">Index of profile to select.</param>
        public void ChangeCharacterProfile(int index)
        {
            // An out-of-range index leaves no profile selected, and the rescan then empties the
            // save list.
            m_currentProfile = GetCharacterProfile(index);
            // since save games are organized by profiles,
            // changing the profile means we must rescan
            // the save system to know which save games
            // are available for the new profile.
            ScanForSaveGames();
        }

        /// <summary>
        /// Changes the currently selected character profile
        /// </summary>
        /// <param name="uniqueID">Unique id of profile to select.</param>
        public void ChangeCharacterProfile(string uniqueID)
        {
            m_currentProfile = GetCharacterProfile(uniqueID);
            // since save games are organized by profiles,
            // changing the profile means we must rescan
            // the save system to know which save games
            // are available for the new profile.
            ScanForSaveGames();
        }

        /// <summary>
        /// Creates a new default character profile if no character profiles
        /// are known when the save system begins.
        /// </summary>
        public CharacterProfile CreateDefaultCharacterProfile()
        {
            if( m_characterProfiles.Count == 0 )
            {
                // The new profile is added at the end, and because the list was empty it lands at
                // index 0, which is why selecting index 0 right after is correct.
                CharacterProfile profile = CreateNewCharacterProfile( "Default" );
                ChangeCharacterProfile( 0 );
                return profile;
            }
            return null;
        }

        /// <summary>
        /// Creates a new character profile and associated output directories for save games.
        /// </summary>
        /// <param name="name">Name of the character profile</param>
        /// <returns>Newly created CharacterProfile object. May return null if the character profile could not be written to disk.</returns>
        public CharacterProfile CreateNewCharacterProfile(string name)
        {
            CharacterProfile profile = new CharacterProfile();
            profile.Title = name;
            profile.UniqueID = SaveSystemUtils.GetUniqueID();
            // The profile is listed in memory only once the serializer has written it to disk; on
            // failure nothing is added.
            profile.Path = SaveSystemUtils.GetProfileFolder(m_saveLocation, profile.UniqueID);

            //  Create directory, descriptor and save state files for the profile
            if (m_serializer.Save(profile))
            {
                m_characterProfiles.Add(profile);
                return profile;
            }

            return null;
        }

        /// <summary>
        /// Serializes a save game and associated screenshot, if provided.
        /// Will overwrite if a save game with that unique ID already has been
        /// written to disk, or will create new files within the appropriate
        /// directories if they do not exist.
        /// </summary>
        /// <param name="saveGame">SaveGame object to serialize to disk.</param>
        /// <param name="saveState">SaveState object to serialize to disk.</param>
        /// <param name="screenshot">Optional screenshot to write alongside save game file.</param>
        /// <returns>True if successfully serialized save game, false otherwise.</returns>
        public bool SaveGame(SaveGame saveGame, SaveState saveState, Texture2D screenshot = null)
        {
            // The screenshot parameter is never used here; only the save game and its state are
            // written.
            if (m_serializer.Save(saveGame, saveState))
            {
                // Re-saving the same SaveGame object overwrites the file without adding a
                // duplicate entry; the check matches by reference, since SaveGame does not
                // override Equals.
                if (!m_saveGames.Contains(saveGame))
                {
                    // A new entry is appended unsorted, so index order is stale until
                    // SortSaveGamesByDate runs.
                    m_saveGames.Add(saveGame);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deserializes a save game from disk.
        /// </summary>
        /// <param name="saveGame">SaveGame object to load from disk.</param>
        /// <returns>SaveState object if successfully loaded, null otherwise.</returns>
        public SaveState LoadGame(SaveGame saveGame)
        {
            return m_serializer.Load(saveGame);
        }

        /// <summary>
        /// Deletes a character profile and all of the save games associated
        /// with it from disk.
        /// </summary>
        /// <param name="index">Index of the character profile to delete</param>
        public void DeleteCharacterProfile(int index)
        {
            CharacterProfile profile = GetCharacterProfile(index);
            // The in-memory entry is removed only after the disk delete succeeds, so the list
            // stays in step with the disk on failure.
            if (profile != null && m_serializer.Delete(profile))
            {
                m_characterProfiles.RemoveAt(index);
            }
        }

        /// <summary>
        /// Deletes a given save game file from disk.
        /// </summary>
        /// <param name="index">Index of the save game to delete</param>
        public void DeleteSaveGame(int index)
        {
            SaveGame saveGame = GetSaveGame(index);
            if (saveGame != null && m_serializer.Delete(saveGame))
            {
                m_saveGames.RemoveAt(index);
            }
        }

        /// <summary>
        /// Deletes a given save game file from disk.
        /// </summary>
        /// <param name="saveGame">SaveGame object to delete.</param>
        private void DeleteSaveGame(SaveGame saveGame)
        {
            if (saveGame != null && m_serializer.Delete(saveGame))
            {
                m_saveGames.Remove(saveGame);
            }
        }


        /// <summary>
        /// Scans the save game directory on disk and looks for character profiles.
        /// </summary>
        /// <seealso cref="ScanForSaveGames"/>
        public void ScanForCharacterProfiles()
        {
            string directory = SaveSystemUtils.GetSaveFolder(m_saveLocation);
            // Replaces the profile list outright, so earlier profile indices become invalid.
            m_characterProfiles = m_serializer.ScanForCharacterProfiles(directory);
            // Clear out save games in case there is no selected
            // character profile at this time. If there is a valid
            // character profile, scan for save games afterward.
            m_saveGames = new List<SaveGame>();
        }

        /// <summary>
        /// Scans the save directory for a given character profile for save
        /// games in a character profile is currently selected.
        /// </summary>
        /// <seealso cref="ScanForCharacterProfiles"/>
        public void ScanForSaveGames()
        {
            if (m_currentProfile != null)
            {
                m_saveGames = m_serializer.ScanForSaveGames(m_currentProfile);
                // Sorted newest first, so index 0 is the most recent save after a scan.
                SortSaveGamesByDate();
            }
            else
            {
                m_saveGames = new List<SaveGame>();
            }
        }

        /// <summary>
        /// Trims out manual and checkpoint saves until the number
        /// of known save games is less than the given maximum.
        /// </summary>
        /// <param name="maxSavesAllowed">Maximum number of save games allowed.</param>
        public void TrimNumberOfSaveGames(SaveGameType saveGameType, int maxSavesAllowed)
        {
            int count = 0;
            // Sorting newest first means the oldest saves of the type are the ones deleted once
            // the count exceeds the maximum. With a maximum of 3 and 5 saves of that type, the 4th
            // and 5th are removed.
            SortSaveGamesByDate();

            for (int i = 0; i < m_saveGames.Count; ++i)
            {
                if (m_saveGames[i].Type == saveGameType)
                {
                    ++count;
                    if (count > maxSavesAllowed)
                    {
                        // Steps the index back so the element that shifts into the freed slot is
                        // not skipped. If a delete fails, nothing is removed and i moves on
                        // to the next entry.
                        int countBefore = m_saveGames.Count;
                        DeleteSaveGame(i);
                        if (m_saveGames.Count < countBefore)
                        {
                            --i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sort the character profiles by date, most recent first.
        /// </summary>
        public void SortCharacterProfilesByDate()
        {
            // Negating CompareTo reverses the order so the newest comes first.
            m_characterProfiles.Sort(delegate(CharacterProfile a, CharacterProfile b) { return a.CompareTo(b) * -1; });
        }

        /// <summary>
        /// Sort the manual save games by date, most recent first.
        /// </summary>
        public void SortSaveGamesByDate()
        {
            // Negating reverses the oldest-first CompareTo, so the newest save comes first; all
            // save types are sorted, not only manual ones.
            m_saveGames.Sort(delegate(SaveGame a, SaveGame b) { return a.CompareTo(b) * -1; });
        }
    }
}
