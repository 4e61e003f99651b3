using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik
{
    /// <summary>
    /// Stands in a streamed world's scene, where the player is spawned only once the world around
    /// it is in place. Spawned is raised a frame after the player has taken back its state, so that
    /// a loading save game waiting on it sees the player in place.
    /// </summary>
    public class StreamingPlayerSpawner : MonoBehaviour
    {
        private static StreamingPlayerSpawner s_instance;

        public event UnityAction Spawned;

        public static bool Exists
        {
            get { return s_instance != null; }
        }

        private void Awake()
        {
            s_instance = this;
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }

        private IEnumerator Start()
        {
            while (!PlayerController.Exists || !PlayerController.GetInstance().IsFullyInitialized)
            {
                yield return null;
            }
            yield return null;

            if (Spawned != null)
            {
                Spawned();
            }
        }
    }
}
