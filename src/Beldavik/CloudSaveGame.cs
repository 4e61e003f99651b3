/*
 * Holds one cloud snapshot's metadata (title, unique ID, version, screenshot bytes, timestamp and
 * save type), ordered by timestamp. The metadata is stored as one caret-separated description
 * string built by GenerateDescription and read back by ParseDescription.
 */
using UnityEngine;
using System;
using Beldavik.Saving;

namespace Beldavik
{ 
    public class CloudSaveGame : IComparable, ISaveGame
    {
        SaveGameType m_type;
        string m_title;
        string m_uniqueID;
        int m_version;
        byte[] m_screenShot;
        DateTime m_timestamp;

        /// <summary>
        /// A blank save has no ID and version 0 and is stamped with the local time; Create is what
        /// assigns an ID.
        /// </summary>
        public CloudSaveGame()
        {
            m_type = SaveGameType.ManualSave;
            m_title = null;
            m_uniqueID = null;
            m_screenShot = null;
            m_version = 0;
            m_timestamp = DateTime.Now;
        }

        public SaveGameType Type
        {
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;
            }
        }

        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
            }
        }

        public string UniqueID
        {
            get
            {
                return m_uniqueID;
            }
            set
            {
                m_uniqueID = value;
            }
        }

        public byte[] Screenshot
        {
            get
            {
                return m_screenShot;
            }
            set
            {
                m_screenShot = value;
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return m_timestamp;
            }
            set
            {
                m_timestamp = value;
            }
        }

        public int Version
        {
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }

        /// <summary>
        /// Orders by timestamp, earliest first; any object that is not a CloudSaveGame compares as
        /// equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is CloudSaveGame)
            {
                return m_timestamp.CompareTo(((CloudSaveGame)obj).m_timestamp);
            }
            return 0;
        }

        public static CloudSaveGame Create()
        {
            // New saves start at version 1 with a fresh ID, while the constructor leaves version 0
            // and no ID.
            var saveGame = new CloudSaveGame
            {
                UniqueID = SaveSystemUtils.GetUniqueID(),
                Version = 1
            };
            return saveGame;
        }

        /// <summary>
        /// Joins Title, Version, Timestamp and Type with '^' in that order, e.g.
        /// Slot^1^&lt;timestamp text&gt;^ManualSave; ParseDescription reads the fields back by this
        /// position.
        /// </summary>
        public static string GenerateDescription(CloudSaveGame saveGame)
        {
            string description = string.Format("{0}^{1}^{2}^{3}", saveGame.Title,
                                  saveGame.Version,
                                  saveGame.Timestamp.ToString(),
                                  saveGame.Type);
            return description;
        }

        public static void ParseDescription(string description, CloudSaveGame saveGame)
        {
            // Empty entries are dropped, and missing trailing fields take defaults, so Slot^2
            // gives title Slot, version 2, the current time and ManualSave.
            string[] tokens = description.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
            saveGame.Title = (tokens.Length > 0) ? tokens[0] : "No Title";
            saveGame.Timestamp = (tokens.Length > 2) ? Utility.ParseDateTime(tokens[2]) : DateTime.Now;
            saveGame.Version = (tokens.Length > 1) ? Utility.ParseInt(tokens[1], 0) : 0;
            saveGame.Type = (tokens.Length > 3) ? Utility.ToEnum<SaveGameType>(tokens[3], SaveGameType.ManualSave) : SaveGameType.ManualSave;
        }
    }
}
