/*
 * Writes whatever message it is given to the Unity console.
 */
using UnityEngine;

namespace Beldavik.Tests
{
    public class RepeatButtonTest : MonoBehaviour
    {
        public void Print(string message)
        {
            Debug.Log(message);
        }
    }
}
