using UnityEngine;

namespace Beldavik.Saving
{
    /// <summary>
    /// Saves and restores a scene object under its unique ID, listed by the scene's
    /// SceneDataCollector. A destroyed object stays listed: an active save records that it is
    /// gone, and loading that save destroys it again.
    /// </summary>
    public class GameObjectSerializer : UniqueID
    {
        public GameObjectStorage Save(SavePass savePass)
        {
            GameObjectStorage storage = new GameObjectStorage();
            if (this == null)
            {
                storage.isDestroyed = (savePass == SavePass.Active);
            }
            else
            {
                storage.Store(gameObject, savePass);
            }
            return storage;
        }

        public void Load(GameObjectStorage storage)
        {
            if (storage.isDestroyed)
            {
                Destroy(gameObject);
            }
            else
            {
                storage.Restore(gameObject);
            }
        }
    }
}
