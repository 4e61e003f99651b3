/*
 * Forwards UpdateTracker to the UI quest tracker when a UIInterface instance exists. Its name
 * matches the message that RunLuaCode sends with SendMessage.
 */
using UnityEngine;
using Beldavik.UI;

namespace Beldavik.Tests
{
    public class UpdateQuestTracker : MonoBehaviour
    {
        public void UpdateTracker()
        {
            if(UIInterface.Instance != null)
            {
                UIInterface.Instance.QuestTracker.UpdateTracker();
            }
        }
    }
}
