/*
 * Holds a destination string and a transition event in the inspector but never uses them. On Start
 * it only logs an error with its GameObject as context.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Tests
{
    public class PortalStone : MonoBehaviour
    {
        [SerializeField]
        private string m_destination;

        [SerializeField]
        private UnityEvent m_onTransition;

        private void Start()
        {
            Debug.LogError("The component PersistentPlayerPosition is no longer supported.", gameObject);
        }
    }
}
