/*
 * Simulates cloud saved games on local disk, one file per save game named from its UniqueID with a
 * .cloud extension in a CloudSave folder. Each file holds the identifier bytes, a version byte, a
 * length-prefixed header (ID, description string, screenshot) and length-prefixed save data. Load
 * rebuilds the in-memory list from the headers alone, LoadSaveGame reads one file's data when
 * asked, and AddSaveGame and DeleteSaveGame change the list and the matching file together. Every
 * operation returns an AsyncTask that is already finished, so callers written for a real
 * asynchronous service resume at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Beldavik
{
    public class EditorCloudSaveGameManager : ICloudSaveGameManager
    {
        /// <summary>
        /// Written right after the identifier bytes; CheckFileFormat rejects any other value, so
        /// changing it makes files written earlier unreadable.
        /// </summary>
        private const byte                          FORMAT_VERSION = 1;

        /// <summary>
        /// Written at the start of every file and compared byte by byte when reading.
        /// </summary>
        private static readonly byte[]              FORMAT_ID = new byte[] {0x89, 0x4E, 0x41, 0x4E, 0x41, 0x57, 0x41, 0x54, 0x41, 0x49, 0x41, 0x0D, 0x0A, 0x1A, 0x0A}; //89 "BELDAVIKA" 0D 0A 1A 0A

        /// <summary>
        /// Entries built by Load carry only header fields; the save data stays on disk until
        /// LoadSaveGame reads it.
        /// </summary>
        private List<CloudSaveGame>                 m_saveGames;

        public EditorCloudSaveGameManager()
        {
            m_saveGames = new List<CloudSaveGame>();
        }

        /// <summary>
        /// Set by Load and cleared by Unload; nothing else in this class reads it.
        /// </summary>
        public bool IsLoaded
        {
            get;
            private set;
        }

        public int SaveGameCount
        {
            get
            {
                return m_saveGames.Count;
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// An index outside the list throws, as the List indexer does.
        /// </summary>
        public CloudSaveGame GetSaveGame(int index)
        {
            return m_saveGames[index];
        }

        public CloudSaveGame GetSaveGame(string uniqueID)
        {
            // Gives the first entry with that ID, or null when none matches.
            return m_saveGames.Find(arg => arg.UniqueID == uniqueID);
        }

        public AsyncTask<bool> AddSaveGame(CloudSaveGame saveGame, byte[] binaryData)
        {
            // Saving an entry already in the list rewrites its file without adding it a second
            // time.
            if(!m_saveGames.Contains(saveGame))
            {
                m_saveGames.Add(saveGame);
            }

            // The path comes from UniqueID alone, so two entries with the same ID share one file
            // and the later write wins.
            string path = GetPersistentPath(saveGame);

            try
            {
                // FileMode.Create truncates, so rewriting a slot never leaves bytes from a longer
                // earlier file.
                using(FileStream fileStream = File.Open(path, FileMode.Create))
                {
                    // The order of these three writes is the file layout that Load and
                    // LoadSaveGame read back; disposing the FileStream closes the file for the
                    // writer too.
                    BinaryWriter        writer = new BinaryWriter(fileStream);

                    WriteFileFormat(writer);
                    WriteSaveGameHeader(writer, saveGame);
                    WriteSaveData(writer, binaryData);
                }

                // Tasks are returned already finished, so callers waiting on them resume
                // immediately.
                return CreateDummyTask(true);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("Could not simulate cloud save write at path: " + path);

                return CreateDummyTask(false);
            }
        }

        public AsyncTask<byte[]> LoadSaveGame(CloudSaveGame saveGame)
        {
            string path = GetPersistentPath(saveGame);

            try
            {
                byte[]            saveData = null;
                
                if(File.Exists(path) == true)
                {
                    using(FileStream fileStream = File.OpenRead(path))
                    {
                        BinaryReader        reader = new BinaryReader(fileStream);

                        // On a mismatch nothing more is read and saveData stays null.
                        if(CheckFileFormat(reader) == true)
                        {
                            // Skips the header block by its length prefix to reach the save data.
                            int             descriptionLength = reader.ReadInt32();

                            fileStream.Position += descriptionLength;

                            saveData = ReadSaveData(reader);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Cloud save path doesn't exist: " + path);
                }

                // A missing file or wrong format still gives a finished task, carrying null data.
                return CreateDummyTask(saveData);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
                Debug.LogWarning("Could not simulate cloud save read at path: " + path);

                return CreateDummyTask<byte[]>(null);
            }
        }

        public AsyncTask<bool> DeleteSaveGame(int index)
        {
            // An index outside the list throws here, before the try, instead of giving a task with
            // false.
            CloudSaveGame       saveGame = GetSaveGame(index);
            
            if(saveGame != null)
            {
                string              path = GetPersistentPath(saveGame);
                
                try
                {
                    if(File.Exists(path) == true)
                    {
                        File.Delete(path);
                    }

                    // The entry is removed only after the file deletion succeeds, so a failed
                    // deletion leaves both the file and the entry in place.
                    m_saveGames.Remove(saveGame);

                    return CreateDummyTask(true);
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                    Debug.LogWarning("Could not simulate cloud save deletion at path: " + path);

                    return CreateDummyTask(false);
                }
            }

            // The file and its list entry are both removed above.
            return CreateDummyTask(false);
        }

        public AsyncTask<bool> Load()
        {
            // Only files ending in .cloud are listed; GetPersistentFolder creates the folder if
            // needed, so a first run gives an empty list instead of an exception.
            string[]        fileNames = Directory.GetFiles(GetPersistentFolder(), "*.cloud");

            // The list is rebuilt from disk; files that fail the format check or throw are skipped
            // and logged, and IsLoaded is still set.
            m_saveGames.Clear();

            foreach(var fileName in fileNames)
            {
                try
                {
                    if(File.Exists(fileName) == false)
                    {
                        continue;
                    }
                    
                    using(FileStream fileStream = File.OpenRead(fileName))
                    {
                        BinaryReader    reader = new BinaryReader(fileStream);

                        if(CheckFileFormat(reader) == true)
                        {
                            // Reading stops after the header, so listing save games never loads
                            // their data.
                            CloudSaveGame header = ReadSaveGameHeader(reader);

                            if(header != null)
                            {
                                m_saveGames.Add(header);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                }
            }

            IsLoaded = true;
            
            return CreateDummyTask<bool>(true);
        }

        public void Unload()
        {
            m_saveGames.Clear();

            IsLoaded = false;
        }

        public void SortByDate()
        {
            // Negating the comparison sorts in descending order.
            m_saveGames.Sort((a, b) => a.CompareTo(b) * -1);
        }

        /// <summary>
        /// Finish is called before the task is handed out, so the result is there when the caller
        /// first checks it.
        /// </summary>
        private AsyncTask<T> CreateDummyTask<T>(T arg)
        {
            AsyncTask<T>        task = new AsyncTask<T>();
            task.Finish(arg);
            
            return task;
        }

        private void WriteFileFormat(BinaryWriter writer)
        {
            writer.Write(FORMAT_ID);
            writer.Write(FORMAT_VERSION);
        }

        private bool CheckFileFormat(BinaryReader reader)
        {
            // A file shorter than the identifier plus version byte makes ReadByte throw an
            // EndOfStreamException, which the catch blocks in Load and LoadSaveGame handle.
            byte[]                  id = reader.ReadBytes(FORMAT_ID.Length);
            // Version is checked before the magic bytes; either mismatch rejects the file.
            byte                    version = reader.ReadByte();

            if(version != FORMAT_VERSION)
            {
                // we only support one file version for now
                return false;
            }

            for(int i = 0, count = id.Length; i < count; ++i)
            {
                if(id[i] != FORMAT_ID[i])
                {
                    return false;
                }
            }
            
            return true;
        }

        private void WriteSaveGameHeader(BinaryWriter writer, CloudSaveGame saveGame)
        {
            using(MemoryStream memoryStream = new MemoryStream())
            {
                BinaryWriter        descriptionWriter = new BinaryWriter(memoryStream);
                
                // BinaryWriter writes a string as a length prefix followed by its UTF-8 bytes,
                // which is the form ReadString expects in ReadSaveGameHeader.
                descriptionWriter.Write(saveGame.UniqueID);
                // The remaining save-game fields travel inside this one string and are filled back
                // in by CloudSaveGame.ParseDescription when the header is read.
                descriptionWriter.Write(CloudSaveGame.GenerateDescription(saveGame));
                // Screenshot is length-prefixed so the reader knows how many bytes to take; a null
                // screenshot would throw here.
                descriptionWriter.Write(saveGame.Screenshot.Length);
                descriptionWriter.Write(saveGame.Screenshot);

                byte[]              headerBuffer = memoryStream.ToArray();
                
                // The header is built in memory first so its length can be written ahead of it and
                // skipped by LoadSaveGame.
                writer.Write(headerBuffer.Length);
                writer.Write(headerBuffer);
            }
        }

        private CloudSaveGame ReadSaveGameHeader(BinaryReader reader)
        {
            // The outer length bounds the read to the header block, so afterwards the reader sits
            // at the save-data length prefix whatever the header holds.
            int                 length = reader.ReadInt32();

            using(MemoryStream memoryStream = new MemoryStream(reader.ReadBytes(length)))
            {
                BinaryReader    descriptionReader = new BinaryReader(memoryStream);

                string              uniqueID = descriptionReader.ReadString();
                string              description = descriptionReader.ReadString();
                
                int                 screenshotSize = descriptionReader.ReadInt32();
                byte[]              screenshot = descriptionReader.ReadBytes(screenshotSize);

                // Only UniqueID and Screenshot are set directly; every other field comes from the
                // parsed description.
                CloudSaveGame       saveGame = CloudSaveGame.Create();
                saveGame.UniqueID = uniqueID;
                saveGame.Screenshot = screenshot;

                CloudSaveGame.ParseDescription(description, saveGame);
                
                return saveGame;
            }
        }

        private void WriteSaveData(BinaryWriter writer, byte[] binaryData)
        {
            // The prefix lets ReadSaveData take exactly the stored bytes; for example, 100 bytes
            // of data are stored as a 4-byte count of 100 followed by those 100 bytes.
            writer.Write(binaryData.Length);
            writer.Write(binaryData);
        }

        private byte[] ReadSaveData(BinaryReader reader)
        {
            int     length = reader.ReadInt32();
            return reader.ReadBytes(length);
        }

        private string GetPersistentPath(CloudSaveGame saveGame)
        {
            // UniqueID is used as the file name without change, so an ID of abc maps to
            // CloudSave/abc.cloud, and the ID must only contain characters that are valid in a
            // file name.
            return string.Format("{0}/{1}.cloud", GetPersistentFolder(), saveGame.UniqueID);
        }

        /// <summary>
        /// Public and static, so other code can find the simulated cloud folder without an
        /// instance.
        /// </summary>
        public static string GetPersistentFolder()
        {
            // Creates the folder on first use so file opens and directory listings do not fail.
            string          path = Saving.SaveSystemUtils.GetPersistentDataFolder(Saving.SaveLocation.GameFolder) + "/CloudSave";

            if(Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }
    }
}
