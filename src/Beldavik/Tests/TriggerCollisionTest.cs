/*
 * Logs the names of this object and of any collider that enters its trigger.
 */
using UnityEngine;

namespace Beldavik.Tests
{
    public class TriggerCollisionTest : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            Debug.LogFormat("{0} collided with {1}", gameObject.name, other.gameObject.name);
        }
    }
}
