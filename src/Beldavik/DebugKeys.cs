/*
 * Function keys bound to debug actions, kept as compile-time constants so they can serve as switch
 * cases and in key checks, and so each binding is changed in one place.
 */
using UnityEngine;

namespace Beldavik
{
    public static class DebugKeys
    {
        public const KeyCode UNLOCK_CLASSES = KeyCode.F6;
        public const KeyCode TEST_NOTIFICATION = KeyCode.F5;
        public const KeyCode TOGGLE_KEYBOARD_INPUT = KeyCode.F7;
        public const KeyCode TOGGLE_CURSOR = KeyCode.F8;
        public const KeyCode FLY_CAMERA = KeyCode.F10;
        public const KeyCode TOGGLE_FPS_COUNTER = KeyCode.F11;
        public const KeyCode GIVE_GEMS = KeyCode.F12;
    }
}
