/*
 * Holds a saved character's title, unique ID, path and timestamp as a serializable record.
 * Profiles compare by timestamp, so sorting a list of them orders it oldest first.
 */
using UnityEngine;
using System;

namespace Beldavik.Saving
{
    [Serializable]
    public class CharacterProfile : IComparable
    {
        private string m_title;
        public string Title { get { return m_title; } set { m_title = value; } }

        private string m_uniqueID;
        public string UniqueID { get { return m_uniqueID; } set { m_uniqueID = value; } }

        private string m_path;
        public string Path { get { return m_path; } set { m_path = value; } }

        private DateTime m_timestamp;
        public DateTime Timestamp { get { return m_timestamp; } set { m_timestamp = value; } }

        public CharacterProfile()
        {
            m_title = null;
            m_path = null;
            m_uniqueID = null;
            // A new profile is stamped with the local creation time, which callers can overwrite
            // through Timestamp.
            m_timestamp = DateTime.Now;
        }

        public int CompareTo(object obj)
        {
            if (obj is CharacterProfile)
            {
                return m_timestamp.CompareTo(((CharacterProfile)obj).m_timestamp);
            }
            // Any argument that is not a CharacterProfile, including null, compares as equal
            // instead of throwing.
            return 0;
        }
    }
}
