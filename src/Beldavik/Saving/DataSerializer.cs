/*
 * Every public operation goes through the private Write or Read helper: Write puts FormatID and
 * FormatVersion first and then calls the given callback, while Read checks both before calling its
 * callback. Both helpers turn any exception into a logged false, so callers get a result instead
 * of an exception. A save game file holds its header before its state. Load skips the header by
 * its length prefix, while ScanForSaveGames decodes only the header. Profiles are found by reading
 * profile.dat in each subfolder of a directory. The Path of a profile and the SavePath and
 * ScreenshotPath of a save game are never read from a file; they are set from where the file was
 * found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Beldavik.Saving
{
    /// <summary>
    /// Writes and reads the save files. Every file starts with the format ID and version; a save
    /// game then holds its length-prefixed header (read alone when scanning) and its state, the
    /// settings file its storage, and a profile's descriptor its title, ID and timestamp. The
    /// subclass picks the encoding.
    /// </summary>
    public abstract class DataSerializer
    {
        /// <summary>
        /// Name of the descriptor file inside each profile's folder.
        /// </summary>
        private const string PROFILE_FILE = "profile.dat";

        /// <summary>
        /// These bytes are written at the start of every file and compared on read, and their
        /// length decides how many bytes Read takes as the ID.
        /// </summary>
        protected abstract byte[] FormatID { get; }
        /// <summary>
        /// Read rejects a file whose version byte differs from this, so files of another version
        /// are skipped and never decoded.
        /// </summary>
        protected abstract byte FormatVersion { get; }

        protected abstract void Serialize(Stream stream, SaveState saveState);
        protected abstract void Serialize(Stream stream, DataStorage saveData);
        protected abstract void Deserialize(Stream stream, out SaveState saveState);
        protected abstract void Deserialize(Stream stream, out DataStorage saveData);
        /// <summary>
        /// Must begin with an Int32 holding the header's byte length, not counting those four
        /// bytes, because Load reads that number and skips exactly that many bytes to reach the
        /// state.
        /// </summary>
        protected abstract void WriteSaveGameHeader(BinaryWriter writer, SaveGame saveGame);
        protected abstract SaveGame ReadSaveGameHeader(BinaryReader reader);

        /// <summary>
        /// Returns false and logs when writing throws.
        /// </summary>
        public bool Save(SaveGame saveGame, SaveState saveState)
        {
            return Write(saveGame.SavePath, writer =>
            {
                WriteSaveGameHeader(writer, saveGame);
                Serialize(writer.BaseStream, saveState);
            });
        }

        /// <summary>
        /// Returns null when Read fails (missing file, other format or version, or an exception),
        /// because saveState is then never assigned.
        /// </summary>
        public SaveState Load(SaveGame saveGame)
        {
            SaveState saveState = null;
            Read(saveGame.SavePath, reader =>
            {
                // skips the header by its length prefix
                int length = reader.ReadInt32();
                // For example, a prefix of 40 moves the stream from the first byte after the
                // prefix to the first byte after the 40-byte header, where Deserialize starts
                // reading the state.
                reader.BaseStream.Position += length;
                Deserialize(reader.BaseStream, out saveState);
            });
            return saveState;
        }

        public bool Save(string path, DataStorage storage)
        {
            return Write(path, writer => Serialize(writer.BaseStream, storage));
        }

        /// <summary>
        /// Returns null on any failure of Read, the same way as loading a save game.
        /// </summary>
        public DataStorage Load(string path)
        {
            DataStorage storage = null;
            Read(path, reader => Deserialize(reader.BaseStream, out storage));
            return storage;
        }

        public bool Save(CharacterProfile profile)
        {
            // The folder is made first, since FileMode.Create creates the file but not a missing
            // folder.
            SaveSystemUtils.CreateDirectory(profile.Path);
            return Write(profile.Path + "/" + PROFILE_FILE, writer =>
            {
                // The fields are written in the order Title, UniqueID, Timestamp, and
                // ScanForCharacterProfiles reads them back in the same order.
                writer.Write(profile.Title);
                writer.Write(profile.UniqueID);
                // ToBinary keeps the DateTimeKind in the long, so DateTime.FromBinary restores the
                // same kind of time.
                writer.Write(profile.Timestamp.ToBinary());
            });
        }

        public bool Delete(CharacterProfile profile)
        {
            try
            {
                // Recursive delete, so the profile's save games and screenshots go with it.
                Directory.Delete(profile.Path, true);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        public bool Delete(SaveGame saveGame)
        {
            try
            {
                // File.Delete does not throw for a missing file, so a save without a screenshot
                // still returns true; if the first delete throws, the screenshot is not attempted.
                File.Delete(saveGame.SavePath);
                File.Delete(saveGame.ScreenshotPath);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        public List<CharacterProfile> ScanForCharacterProfiles(string directory)
        {
            List<CharacterProfile> profiles = new List<CharacterProfile>();
            foreach (string folder in SaveSystemUtils.GetAllSubFolders(directory))
            {
                CharacterProfile profile = new CharacterProfile();
                // A folder is left out when its profile.dat is missing, of another format, or
                // throws while being read; a profile that was partly filled before an exception is
                // dropped.
                if (Read(folder + "/" + PROFILE_FILE, reader =>
                {
                    profile.Title = reader.ReadString();
                    profile.UniqueID = reader.ReadString();
                    profile.Timestamp = DateTime.FromBinary(reader.ReadInt64());
                }))
                {
                    // The path comes from where the folder was found, so a moved profile folder is
                    // still found and gets its new path.
                    profile.Path = folder;
                    profiles.Add(profile);
                }
            }
            return profiles;
        }

        public List<SaveGame> ScanForSaveGames(CharacterProfile profile)
        {
            List<SaveGame> saveGames = new List<SaveGame>();
            foreach (string path in SaveSystemUtils.GetAllSaveFilesInFolder(profile.Path))
            {
                SaveGame saveGame = null;
                // Only the header is decoded here, never the state; a header that decodes to null
                // is left out like an unreadable file.
                if (Read(path, reader => saveGame = ReadSaveGameHeader(reader)) && saveGame != null)
                {
                    saveGame.SavePath = path;
                    saveGame.ScreenshotPath = SaveSystemUtils.ChangeExtension(path, "png");
                    saveGames.Add(saveGame);
                }
            }
            return saveGames;
        }

        private bool Write(string path, Action<BinaryWriter> write)
        {
            try
            {
                // FileMode.Create truncates, so rewriting a file never leaves bytes of a longer one.
                using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
                {
                    writer.Write(FormatID);
                    writer.Write(FormatVersion);
                    // The callback runs after the ID and version, so every payload starts right
                    // after the same prefix that Read checks and consumes.
                    write(writer);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("Could not write file at path: " + path);
                return false;
            }
        }

        /// <summary>
        /// False when the file is missing, of another format or version, or can't be read.
        /// </summary>
        private bool Read(string path, Action<BinaryReader> read)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }

                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    byte[] id = reader.ReadBytes(FormatID.Length);
                    // The ID bytes are read before the version byte, matching the order Write
                    // uses. A file shorter than the ID gives fewer bytes, so SequenceEqual fails;
                    // if it ends before the version byte, ReadByte throws and the catch below
                    // returns false.
                    if (reader.ReadByte() == FormatVersion && id.SequenceEqual(FormatID))
                    {
                        read(reader);
                        return true;
                    }
                }
                // Reached only on an ID or version mismatch; exceptions from the check or from the
                // callback are logged as errors instead.
                Debug.LogWarning("Not a file of this format and version: " + path);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogError("Could not read file at path: " + path);
            }
            return false;
        }
    }
}
