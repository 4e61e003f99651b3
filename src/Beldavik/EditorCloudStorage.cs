/*
 * Gives the editor the same key-value storage as CloudStorage but keeps it in a local file. The
 * constructor loads the file, sets mark the data dirty, and Update or Save rewrite the file with
 * BinaryFormatter, which reads back through CloudStorageBinder. No connection is involved, so sets
 * and gets always act on the dictionary, and the status properties report always available and
 * never syncing.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Beldavik
{
    public class EditorCloudStorage : ICloudStorage
    {
        private Dictionary<string, object>                  m_data;
        private BinaryFormatter                             m_binaryFormatter;

        private float                                       m_uploadInterval;
        private float                                       m_elapsedTime;

        private bool                                        m_isDirty;

        public EditorCloudStorage(float uploadInterval)
        {
            m_data = new Dictionary<string, object>();
            m_binaryFormatter = new BinaryFormatter();
            m_binaryFormatter.Binder = new CloudStorageBinder();
            m_uploadInterval = uploadInterval;
            m_elapsedTime = 0;
            m_isDirty = false;

            // Loading in the constructor makes values from an earlier run readable at once; with
            // no file the dictionary starts empty.
            LoadSnapshot();
        }

        #region Public
        
        public string SaveID
        {
            get
            {
                // Shares the cloud snapshot name, so both implementations report the same SaveID.
                return CloudStorage.SAVE_ID;
            }
        }
        
        public bool IsAvailable
        {
            get
            {
                return true;
            }
        }

        public bool IsSaving
        {
            get
            {
                return false;
            }
        }

        public bool IsLoading
        {
            get
            {
                return false;
            }
        }
        
        public bool IsSyncing
        {
            get
            {
                return false;
            }
        }
        
        public void SetBool(string key, bool value)
        {
            SetObject(key, value);
        }

        public void SetInt(string key, int value)
        {
            SetObject(key, value);
        }

        public void SetFloat(string key, float value)
        {
            SetObject(key, value);
        }

        public void SetString(string key, string value)
        {
            SetObject(key, value);
        }

        public bool GetBool(string key, bool defValue = false)
        {
            return GetObject(key, defValue);
        }

        public int GetInt(string key, int defValue = 0)
        {
            return GetObject(key, defValue);
        }

        public float GetFloat(string key, float defValue = 0.0f)
        {
            return GetObject(key, defValue);
        }

        public string GetString(string key, string defValue = null)
        {
            return GetObject(key, defValue);
        }
        
        public void Update()
        {
            // Same timing as CloudStorage.Update but without the connection and sync checks: the
            // count runs while dirty and resets when clean.
            if(m_isDirty)
            {
                m_elapsedTime += Time.deltaTime;
                
                if(m_elapsedTime >= m_uploadInterval)
                {
                    m_isDirty = false;
                    m_elapsedTime = 0.0f;
                    
                    CreateSnapshot();
                }
            }
            else
            {
                m_elapsedTime = 0.0f;
            }
        }

        public void DeleteAll()
        {
            // Marks dirty so the emptied dictionary is written to the file on the next upload.
            m_isDirty = true;
            m_data.Clear();
        }
        
        /// <summary>
        /// Nothing to release: no texture or event subscriptions are held.
        /// </summary>
        public void Dispose()
        {
        }

        public void Save()
        {
            if(m_isDirty)
            {
                m_isDirty = false;
                m_elapsedTime = 0.0f;
                
                CreateSnapshot();
            }
        }
        
        #endregion

        #region Private

        /// <summary>
        /// Unlike CloudStorage, writes are never dropped.
        /// </summary>
        private void SetObject(string key, object value)
        {
            if(m_data.ContainsKey(key))
            {
                m_data[key] = value;
            }
            else
            {
                m_data.Add(key, value);
            }

            m_isDirty = true;
        }

        /// <summary>
        /// Returns defValue only for a missing key or for a value of another type.
        /// </summary>
        private T GetObject<T>(string key, T defValue)
        {
            object obj = null;

            if(m_data.TryGetValue(key, out obj) && obj is T)
            {
                return (T)obj;
            }

            return defValue;
        }

        /// <summary>
        /// Runs synchronously and writes the whole dictionary; file errors propagate to the caller
        /// of Update or Save.
        /// </summary>
        private void CreateSnapshot()
        {
            string          fileName = GetPersistentFileName();

            using(FileStream stream = File.OpenWrite(fileName))
            {
                m_binaryFormatter.Serialize(stream, m_data);
            }
        }

        /// <summary>
        /// Deserialization errors, including binder rejections, are not caught here and propagate
        /// out of the constructor.
        /// </summary>
        private void LoadSnapshot()
        {
            string              fileName = GetPersistentFileName();

            if(File.Exists(fileName))
            {
                using(FileStream stream = File.OpenRead(fileName))
                {
                    m_data = m_binaryFormatter.Deserialize(stream) as Dictionary<string, object>;
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Both reading and writing use this path, so deleting that file resets the editor storage.
        /// </summary>
        public static string GetPersistentFileName()
        {
            return Saving.SaveSystemUtils.GetPersistentFolder(Saving.SaveLocation.GameFolder, "cloud_storage.cloud");
        }
    }
}
