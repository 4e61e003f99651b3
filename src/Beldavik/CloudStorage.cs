/*
 * Keeps game values in an in-memory string-keyed dictionary and syncs it as one Google Play
 * saved-game snapshot. Setters and getters act only while GooglePlayService reports a connection.
 * A set marks the data dirty, and Update uploads once the dirty state has lasted uploadInterval
 * seconds, while Save uploads at once. A connection event starts a download that replaces the
 * dictionary, and a disconnection empties it. Upload and download share the IsSyncing gate, so at
 * most one runs at a time, and each subscribes a one-shot result handler that removes itself.
 * CloudStorageBinder limits which types deserialization may create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Beldavik
{
    public class CloudStorage : ICloudStorage
    {
        /// <summary>
        /// Name of the snapshot that is both written and read; EditorCloudStorage reuses it for its
        /// SaveID.
        /// </summary>
        public const string SAVE_ID = "a98e6b015f764b8f87a4e07089c90daf";

        /// <summary>
        /// The whole saved state, serialized as one object on upload and replaced wholesale by a
        /// successful download.
        /// </summary>
        private Dictionary<string, object>                  m_data;
        private BinaryFormatter                             m_binaryFormatter;

        /// <summary>
        /// Seconds the data must stay dirty, while connected and idle, before Update uploads;
        /// m_elapsedTime counts toward it and is reset whenever those conditions break.
        /// </summary>
        private float                                       m_uploadInterval;
        private float                                       m_elapsedTime;

        /// <summary>
        /// Set by every change and by a failed upload, and cleared just before a snapshot is
        /// created, so changes made during an upload set it again.
        /// </summary>
        private bool                                        m_isDirty;
        /// <summary>
        /// Upload and download flags; IsSyncing ORs them to keep the two operations from
        /// overlapping.
        /// </summary>
        private bool                                        m_isUploadingData;
        private bool                                        m_isDownloadingData;

        /// <summary>
        /// A 1x1 texture passed as the snapshot image, created here and destroyed in Dispose.
        /// </summary>
        private Texture2D                                   m_dummyTexture;

        public CloudStorage(float uploadInterval)
        {
            m_data = new Dictionary<string, object>();
            m_binaryFormatter = new BinaryFormatter();
            // The binder makes deserialization throw for any type outside its allowed set, and
            // HandleGameSaveLoaded turns that throw into a cleared dictionary.
            m_binaryFormatter.Binder = new CloudStorageBinder();
            m_uploadInterval = uploadInterval;
            m_elapsedTime = 0;
            m_isUploadingData = false;
            m_isDownloadingData = false;
            m_isDirty = false;

            m_dummyTexture = new Texture2D(1, 1);

            // The static events keep this instance subscribed until Dispose removes both handlers,
            // so Dispose has to be called when the storage is dropped.
            GooglePlayService.Connected += OnGooglePlayServiceConnected;
            GooglePlayService.Disconnected += OnGooglePlayServiceDisconnected;
        }

        #region Public
        
        public string SaveID
        {
            get
            {
                return SAVE_ID;
            }
        }
        
        public bool IsAvailable
        {
            get
            {
                return GooglePlayService.IsConnected;
            }
        }

        public bool IsSaving
        {
            get
            {
                return m_isUploadingData;
            }
        }

        public bool IsLoading
        {
            get
            {
                return m_isDownloadingData;
            }
        }
        
        public bool IsSyncing
        {
            get
            {
                return m_isUploadingData || m_isDownloadingData;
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
            // Example: with an interval of 5 and frames of 0.016 seconds, the upload starts on the
            // 313th qualifying frame in a row; any frame that is clean, disconnected or syncing
            // resets the count to zero.
            if(m_isDirty && GooglePlayService.IsConnected && !IsSyncing)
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

        /// <summary>
        /// Works only while connected; the emptied dictionary is then uploaded like any other
        /// change, overwriting the snapshot.
        /// </summary>
        public void DeleteAll()
        {
            if(GooglePlayService.IsConnected)
            {
                m_isDirty = true;
                m_data.Clear();
            }
        }
        
        public void Dispose()
        {
            if(m_dummyTexture != null)
            {
                UnityEngine.Object.Destroy(m_dummyTexture);
            }

            GooglePlayService.Connected -= OnGooglePlayServiceConnected;
            GooglePlayService.Disconnected -= OnGooglePlayServiceDisconnected;
        }

        /// <summary>
        /// Uploads immediately instead of waiting for the interval, under the same dirty, connected
        /// and idle conditions as Update.
        /// </summary>
        public void Save()
        {
            if(m_isDirty && GooglePlayService.IsConnected && !IsSyncing)
            {
                m_isDirty = false;
                m_elapsedTime = 0.0f;
                
                CreateSnapshot();
            }
        }
        
        #endregion

        #region Private

        /// <summary>
        /// Writes made while disconnected are dropped without marking dirty; the dictionary is
        /// emptied on disconnect and replaced on the next connect anyway.
        /// </summary>
        private void SetObject(string key, object value)
        {
            if(GooglePlayService.IsConnected)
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
        }

        /// <summary>
        /// Returns defValue when disconnected, when the key is missing or when the stored value has
        /// another type; for example, a value set with SetInt and read with GetFloat yields
        /// defValue, because a boxed int is not a float.
        /// </summary>
        private T GetObject<T>(string key, T defValue)
        {
            if(GooglePlayService.IsConnected)
            {
                object obj = null;

                if(m_data.TryGetValue(key, out obj) && obj is T)
                {
                    return (T)obj;
                }
            }
            
            return defValue;
        }

        /// <summary>
        /// Every new connection reloads from the cloud, and values set before the download finishes
        /// are replaced when it assigns m_data.
        /// </summary>
        private void OnGooglePlayServiceConnected()
        {
            m_elapsedTime = 0.0f;

            LoadSnapshot();
        }

        /// <summary>
        /// Dropping the data keeps values from one connection out of the next, and both flags are
        /// forced off so IsSyncing cannot stay true after a disconnect.
        /// </summary>
        private void OnGooglePlayServiceDisconnected()
        {
            m_data.Clear();
            m_elapsedTime = 0.0f;
            m_isDownloadingData = false;
            m_isUploadingData = false;
        }

        private void CreateSnapshot()
        {
            if (!IsSyncing)
            {
                byte[]              snapShotData = null;

                m_isUploadingData = true;
                
                using (MemoryStream stream = new MemoryStream())
                {
                    // The entire dictionary is serialized each time, not just the changed keys.
                    m_binaryFormatter.Serialize(stream, m_data);
                    snapShotData = stream.ToArray();
                }
                
                // The handler is attached before the call so it is already in place even if the
                // result is raised during the call.
                GooglePlaySavedGamesManager.ActionGameSaveResult += HandleGameSaveResult;

                try
                {
                    GooglePlaySavedGamesManager.Instance.CreateNewSnapshot(SAVE_ID, "Cloud Storage", m_dummyTexture, snapShotData, 0);
                }
                catch
                {
                    // If the call throws, the handler and the flag are rolled back so a later
                    // upload can start.
                    GooglePlaySavedGamesManager.ActionGameSaveResult -= HandleGameSaveResult;
            
                    m_isUploadingData = false;
                }
            }
        }
        
        private void HandleGameSaveResult(GP_SpanshotLoadResult result)
        {
            // The handler removes itself, so each upload receives exactly one result.
            GooglePlaySavedGamesManager.ActionGameSaveResult -= HandleGameSaveResult;
            m_isUploadingData = false;

            if(!result.IsSucceeded)
            {
                // A failed upload marks the data dirty again, so Update retries after another full
                // interval.
                m_isDirty = true;
            }
        }

        private void LoadSnapshot()
        {
            if(!IsSyncing)
            {
                m_isDownloadingData = true;

                GooglePlaySavedGamesManager.ActionGameSaveLoaded += HandleGameSaveLoaded;

                try
                {
                    GooglePlaySavedGamesManager.Instance.LoadSpanshotByName(SAVE_ID);
                }
                catch
                {
                    GooglePlaySavedGamesManager.ActionGameSaveLoaded -= HandleGameSaveLoaded;
            
                    m_isDownloadingData = false;
            
                    // A failed load request leaves an empty dictionary rather than data from
                    // before.
                    Clear();
                }
            }
        }
        
        private void HandleGameSaveLoaded(GP_SpanshotLoadResult result)
        {
            GooglePlaySavedGamesManager.ActionGameSaveLoaded -= HandleGameSaveLoaded;
            
            if(result.IsSucceeded)
            {
                using (MemoryStream stream = new MemoryStream(result.Snapshot.bytes))
                {
                    try
                    {
                        // The "as" cast gives null for a snapshot of another type; Clear then
                        // creates a new dictionary.
                        m_data = m_binaryFormatter.Deserialize(stream) as Dictionary<string, object>;
                    }
                    catch
                    {
                        // Any deserialization failure, including a SerializationException from
                        // CloudStorageBinder, empties whatever m_data held, since the assignment
                        // above never completed.
                        Clear();
                    }
                }

                if(m_data == null)
                {
                    Clear();
                }
            }

            // The flag clears on both success and failure; on failure m_data keeps its current
            // contents.
            m_isDownloadingData = false;
        }

        /// <summary>
        /// Reuses the existing dictionary when there is one, and allocates a new one only when the
        /// as-cast left m_data null.
        /// </summary>
        private void Clear()
        {
            if(m_data == null)
            {
                m_data = new Dictionary<string, object>();
            }
            else
            {
                m_data.Clear();
            }
        }
        
        #endregion
    }

    /// <summary>
    /// Permits a type only if it resolves and comes from the same assembly as object: primitives,
    /// string, object, arrays of permitted elements, and System.Collections.Generic types whose
    /// type arguments are all permitted. Example: Dictionary&lt;string, object&gt; passes because
    /// its namespace matches and both string and object are allowed.
    /// </summary>
    internal sealed class CloudStorageBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // A name that does not resolve gives null, which IsAllowed rejects, so BindToType
            // throws.
            Type type = Type.GetType(typeName + ", " + assemblyName);

            if(IsAllowed(type))
            {
                return type;
            }

            throw new SerializationException("Unexpected type in cloud storage data: " + typeName);
        }

        private static bool IsAllowed(Type type)
        {
            if(type == null || type.Assembly != typeof(object).Assembly)
            {
                return false;
            }

            if(type.IsPrimitive || type == typeof(string) || type == typeof(object))
            {
                return true;
            }

            // Arrays are checked by element type, recursively, so int[][] passes.
            if(type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }

            if(type.Namespace != "System.Collections.Generic")
            {
                return false;
            }

            // Each type argument is checked recursively, so a nested type such as List<List<int>>
            // is accepted only if every level is.
            foreach(Type argument in type.GetGenericArguments())
            {
                if(!IsAllowed(argument))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
