// Replacement for the Dialogue System library (PixelCrushers.DialogueSystem): its debug settings, the
// manager's alert, the database reset options, conditions and the Usable component, with only the members
// the game's files call, written from those callers. The dialogue UI is not rebuilt: an alert is written
// to the log.
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>What the system logs, and the prefix of its lines.</summary>
    public static class DialogueDebug
    {
        public static bool LogInfo = false;
        public static bool LogWarnings = true;
        public static string Prefix = "Dialogue System";
    }

    public static class DialogueManager
    {
        /// <summary>Shows a message to the player.</summary>
        public static void ShowAlert(string message)
        {
            Debug.Log(DialogueDebug.Prefix + ": Alert: " + message);
        }
    }

    /// <summary>What a reset keeps of the loaded dialogue databases.</summary>
    public enum DatabaseResetOptions
    {
        RevertToDefault,
        KeepAllLoaded
    }

    /// <summary>A condition set in the inspector: true when each of its Lua conditions is.</summary>
    [Serializable]
    public class Condition
    {
        public string[] luaConditions = new string[0];

        public bool IsTrue(Transform interactor)
        {
            foreach (string luaCondition in luaConditions)
            {
                if (!string.IsNullOrEmpty(luaCondition) && !Lua.IsTrue(luaCondition)) return false;
            }
            return true;
        }
    }

    /// <summary>Marks an object that the player can use.</summary>
    public class Usable : MonoBehaviour
    {
    }
}
