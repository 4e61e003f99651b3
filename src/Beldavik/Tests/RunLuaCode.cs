/*
 * Runs inspector-written Lua through the Dialogue System when its Condition holds, then sends
 * UpdateTracker to the player's UI. The UI message is sent even when the condition fails, but only
 * if a PlayerController instance exists.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

namespace Beldavik.Tests
{
    public class RunLuaCode : MonoBehaviour
    {
        [SerializeField]
        private bool m_debugLua;

        [SerializeField]
        [Multiline]
        private string m_luaCode;

        [SerializeField]
        private Condition m_condition;

        public void RunLua()
        {
            if(m_condition.IsTrue(null))
            {
                Lua.Run(m_luaCode, m_debugLua);
            }

            if(PlayerController.GetInstance() != null)
            {
                PlayerController.GetInstance().UI.SendMessage("UpdateTracker");
            }
        }
    }
}
