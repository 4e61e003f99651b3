/*
 * Manages the Google Play connection used for cloud saves and owns the CloudSaveGameManager.
 * Connect sends one connection request and returns a GooglePlayTask that finishes once the result
 * arrives and cloud storage has stopped loading. Connection state changes are passed on as the
 * Connected and Disconnected events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Beldavik.Saving;

namespace Beldavik
{
    public class CloudSaveService : MonoBehaviour, ICloudSaveService
    {
        public ICloudSaveGameManager SaveGameManager { get; private set; }

        /// <summary>
        /// The single pending connect task; a non-null value blocks further Connect calls.
        /// </summary>
        GooglePlayTask m_activeTask;

        public event UnityEngine.Events.UnityAction Connected;
        public event UnityEngine.Events.UnityAction Disconnected;

        bool IsConnected
        {
            get
            {
                return (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED);
            }
        }

        bool IsConnecting
        {
            get
            {
                return (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTING);
            }
        }

        /// <summary>
        /// Subscribed here and removed in OnDestroy, which also disposes the save game manager.
        /// </summary>
        void Awake()
        {
            GooglePlayConnection.ActionConnectionStateChanged += OnConnectionStateChanged;
            SaveGameManager = new CloudSaveGameManager();
        }

        void OnDestroy()
        {
            GooglePlayConnection.ActionConnectionStateChanged -= OnConnectionStateChanged;
            SaveGameManager.Dispose();
        }

        public GooglePlayTask Connect()
        {
            // Returns null if a request is pending or the connection is already up or coming up.
            if (m_activeTask == null && !IsConnected && !IsConnecting)
            {
                GooglePlayTask task = CreateNewAsyncTask();
                GooglePlayConnection.ActionConnectionResultReceived += OnConnectionResultReceived;
                GooglePlayConnection.Instance.Connect();
                return task;
            }
            return null;
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                GooglePlayConnection.Instance.Disconnect();
            }
        }

        /// <summary>
        /// Runs on every state change, not only those caused by Connect; states other than
        /// connected and disconnected raise no event.
        /// </summary>
        void OnConnectionStateChanged(GPConnectionState state)
        {
            Debug.LogFormat("*** CloudSaveService.OnConnectionStateChanged: {0} ***", state);
            if (state == GPConnectionState.STATE_CONNECTED)
            {
                if (Connected != null)
                    Connected();
            }
            else if (state == GPConnectionState.STATE_DISCONNECTED)
            {
                if (Disconnected != null)
                    Disconnected();
            }
        }

        void OnConnectionResultReceived(GooglePlayConnectionResult result)
        {
            GooglePlayConnection.ActionConnectionResultReceived -= OnConnectionResultReceived;
            StartCoroutine(OnConnectionResultReceivedAsync(result));
        }

        IEnumerator OnConnectionResultReceivedAsync(GooglePlayConnectionResult result)
        {
            // Waits one frame, then until SaveSystem.CloudStorage stops loading, before the
            // connect task is reported finished.
            yield return null;

            ICloudStorage cloudStorage = SaveSystem.CloudStorage;
            while (cloudStorage.IsLoading)
            {
                yield return null;
            }

            if (result.code == GP_ConnectionResultCode.RESULT_SUCCESS)
            {
                FinishActiveAsyncTask(true, null);
            }
            else
            {
                FinishActiveAsyncTask(false, "Connection to Cloud Save service failed: " + result.code.ToString());
            }
        }

        GooglePlayTask CreateNewAsyncTask()
        {
            if (m_activeTask == null)
            {
                m_activeTask = new GooglePlayTask();
                return m_activeTask;
            }
            return null;
        }

        /// <summary>
        /// The result is set before Finish and the slot cleared after, so Connect can be called
        /// again.
        /// </summary>
        void FinishActiveAsyncTask(bool success, string error)
        {
            if (m_activeTask != null)
            {
                m_activeTask.Success = success;
                m_activeTask.Error = error;
                m_activeTask.Finish();
                m_activeTask = null;
            }
        }
    }
}
