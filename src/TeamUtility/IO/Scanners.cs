/*
 * Callback for key scanning. It receives a KeyCode and extra arguments and returns a bool.
 */
using UnityEngine;

namespace TeamUtility.IO
{
    public delegate bool KeyScanHandler(KeyCode key, object[] args);
}
