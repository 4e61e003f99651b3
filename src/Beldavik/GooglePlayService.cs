using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik
{
    /// <summary>
    /// Result of a connect operation: Success and Error are set before Finish is called.
    /// </summary>
    public class GooglePlayTask : AsyncTask
    {
        public GooglePlayTask()
        {
        }

        public bool Success
        {
            get;
            set;
        }

        public string Error
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Single entry point that connects cloud save, then billing, and raises Connected only once
    /// both succeed.
    /// </summary>
    public class GooglePlayService : MonoBehaviour
    {
        private static GooglePlayTask           m_activeTask = null;

        private static GooglePlayService        m_instance;
        
        public static event UnityAction         Connected;
        public static event UnityAction         Disconnected;

        public static bool                      IsConnected
        {
            get;
            private set;
        }

        public static bool                      IsConnecting
        {
            get;
            private set;
        }

        public static ICloudSaveService         CloudSave
        {
            get;
            private set;
        }

        public static IBillingService           Billing
        {
            get;
            private set;
        }

        public GooglePlayService()
        {
        }

        private void Awake()
        {
            if(m_instance == null)
            {
                m_instance = this;
                
                Initialize();
            }
            else
            {
                // Only the component is removed; its GameObject stays.
                Destroy(this);
            }
        }

        private void OnDestroy()
        {
            if(m_instance == this)
            {
                m_instance = null;
                m_activeTask = null;

                // Static events are cleared so subscribers do not outlive the owning instance.
                Connected = null;
                Disconnected = null;

                CloudSave = null;
                Billing = null;
            }
        }

        private static void Initialize()
        {
            if(CloudSave == null)
            {
#if UNITY_EDITOR
                CloudSave = CreateService<EditorCloudSaveService>();
#else
                CloudSave = CreateService<CloudSaveService>();
#endif
            }

            if(Billing == null)
            {
                Billing = CreateService<BillingService>();
            }
        }

        private static T CreateService<T>() where T : MonoBehaviour
        {
            GameObject          gameObject = new GameObject(typeof(T).Name);
            T                   component = gameObject.AddComponent<T>();

            DontDestroyOnLoad(gameObject);

            return component;
        }

        public static GooglePlayTask Connect()
        {
            if(IsConnected || IsConnecting)
            {
                // Returns null while connected or connecting, so callers must check before waiting
                // on the task.
                return null;
            }

            if(CloudSave == null || Billing == null)
            {
                GooglePlayTask          task = new GooglePlayTask();

                task.Success = false;
                task.Error = "You need to initialize the Google Play services before attempting to connect!";
                task.Finish();

                return task;
            }

            GooglePlayTask              taskExternal = CreateNewAsyncTask();

            TaskManager.StartTask(ConnectToGooglePlayService());

            return taskExternal;
        }

        private static IEnumerator ConnectToGooglePlayService()
        {
            IsConnecting = true;

            GooglePlayTask              task = CloudSave.Connect();
            yield return task;

            if(task.Success)
            {
                // Subscribed only after success so losing cloud save connection tears down
                // everything.
                CloudSave.Disconnected += OnCloudSaveServiceDisconnected;
            }
            else
            {
                IsConnecting = false;

                IsConnected = false;

                FinishActiveAsyncTask(false, task.Error);

                yield break;
            }

            task = Billing.Connect();
            yield return task;

            if(!task.Success)
            {
                // Cloud save is undone when billing fails, so the service is never left half
                // connected.
                CloudSave.Disconnected -= OnCloudSaveServiceDisconnected;
                CloudSave.Disconnect();

                IsConnecting = false;

                IsConnected = false;

                FinishActiveAsyncTask(false, task.Error);

                yield break;
            }

            IsConnecting = false;

            IsConnected = true;

            FinishActiveAsyncTask(true, null);

            // The task is finished before the event, so waiters resume before event handlers run.
            RaiseConnectedEvent();
        }

        public static void Disconnect()
        {
            if(IsConnected)
            {
                CloudSave.Disconnected -= OnCloudSaveServiceDisconnected;
                CloudSave.Disconnect();
                Billing.Disconnect();
                IsConnected = false;

                RaiseDisconnectedEvent();
            }
        }

        private static void OnCloudSaveServiceDisconnected()
        {
            Disconnect();
        }

        private static GooglePlayTask CreateNewAsyncTask()
        {
            if(m_activeTask == null)
            {
                m_activeTask = new GooglePlayTask();
                return m_activeTask;
            }

            // Returns null when a task is already pending; the pending task gets the result.
            return null;
        }

        private static void FinishActiveAsyncTask(bool success, string error)
        {
            if(m_activeTask != null)
            {
                m_activeTask.Success = success;
                m_activeTask.Error = error;
                m_activeTask.Finish();
                m_activeTask = null;
            }
        }

        private static void RaiseConnectedEvent()
        {
            if(Connected != null)
            {
                Connected();
            }
        }

        private static void RaiseDisconnectedEvent()
        {
            if(Disconnected != null)
            {
                Disconnected();
            }
        }
    }
}
