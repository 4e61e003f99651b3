/*
 * Logs an error on Awake reporting that this component is unsupported.
 */
using UnityEngine;

public class PersistentContainer : MonoBehaviour
{
    void Awake()
    {
        Debug.LogError("The component PersistentContainer is no longer supported.", gameObject);
    }
}
