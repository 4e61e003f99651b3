/*
 * Has no behaviour; on Start it only logs an error with its GameObject as context.
 */
using UnityEngine;

namespace Beldavik.Tests
{
    public class ResetTestOnEscape : MonoBehaviour
    {
        private void Start()
        {
            Debug.LogError("The component ResetTestOnEscape is no longer supported.", gameObject);
        }
    }
}
