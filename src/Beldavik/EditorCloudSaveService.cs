/*
 * Simulates a cloud save connection in the editor without any network: Connect and Disconnect only
 * flip a flag and raise the matching event when the state actually changes, and every Connect
 * returns a task that is already finished and successful.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik
{
    public class EditorCloudSaveService : MonoBehaviour, ICloudSaveService
    {
        private bool                            m_isConnected;

        public EditorCloudSaveService()
        {
        }

        public event UnityAction                Connected;
        public event UnityAction                Disconnected;

        public ICloudSaveGameManager            SaveGameManager
        {
            get;
            private set;
        }

        #region Private
        
        private void Awake()
        {
            m_isConnected = false;

            // The manager lives from Awake to OnDestroy, which disposes it.
            SaveGameManager = new EditorCloudSaveGameManager();
        }

        private void OnDestroy()
        {
            SaveGameManager.Dispose();
        }
        
        #endregion

        #region Public

        public GooglePlayTask Connect()
        {
            if(!m_isConnected)
            {
                m_isConnected = true;

                if(Connected != null)
                {
                    Connected();
                }
            }

            // Returned even when already connected, so callers always get a finished, successful
            // task.
            return CreateDummyTask();
        }

        public void Disconnect()
        {
            // A second Disconnect raises nothing.
            if(m_isConnected)
            {
                m_isConnected = false;

                if(Disconnected != null)
                {
                    Disconnected();
                }
            }
        }

        #endregion
        
        #region Helpers

        private GooglePlayTask CreateDummyTask()
        {
            GooglePlayTask      task = new GooglePlayTask();
            task.Success = true;
            task.Error = null;
            task.Finish();

            return task;
        }
        
        #endregion
    }
}
