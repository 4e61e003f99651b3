/*
 * Logs an error on Awake reporting that this component is unsupported.
 */
using UnityEngine;

public class LoadProfilePrefsOnStart : MonoBehaviour
{
    void Awake()
    {
        Debug.LogError("The component LoadProfilePrefsOnStart is no longer supported.", gameObject);
    }
}
