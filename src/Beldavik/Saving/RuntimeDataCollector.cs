using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Saving
{
    /// <summary>
    /// Sits on a prefab spawned at run time through SaveSystem.InstantiateRuntimeObject. Its
    /// resource ID names the prefab in the ResourceCollection, so a loaded save can spawn it again
    /// and give it back its state.
    /// </summary>
    public class RuntimeDataCollector : MonoBehaviour, IRuntimeDataCollector
    {
        [SerializeField]
        private string m_resourceID;

        public event UnityAction<RuntimeDataCollector> Destroyed;

        public string ResourceID
        {
            get { return m_resourceID; }
        }

        public RuntimeStorage Collect(SavePass savePass)
        {
            RuntimeStorage storage = new RuntimeStorage();
            storage.Store(gameObject, savePass);
            return storage;
        }

        public void Restore(RuntimeStorage saveData)
        {
            if (saveData != null)
            {
                saveData.Restore(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (Destroyed != null)
            {
                Destroyed(this);
            }
        }
    }
}
