/*
 * Adds a fixed step to a Dialogue System Lua variable, clamped to a range, and fires an alert and
 * optional Lua code when the value newly lands on the minimum or maximum; afterwards the quest
 * tracker is refreshed if the UI exists.
 */
using Beldavik.UI;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Beldavik.Tests
{
  public class IncrementQuestVariable : MonoBehaviour
  {
    public string variableName;
    public int increment;
    public int minValue;
    public int maxValue;
    public bool alert;
    public string alertMessageOnMin;
    public string alertMessageOnMax;
    public bool runLua;
    public bool debugLua;
    [Multiline]
    public string luaCodeOnMin;
    [Multiline]
    public string luaCodeOnMax;

    public void Increment()
    {
      if (string.IsNullOrEmpty(variableName))
      {
        return;
      }

      // Example: prev 4, increment 3, range 0 to 5 gives 5, which differs from 4 and equals max,
      // so the max alert and Lua run; the next call yields 5 again and fires nothing.
      int prevValue = DialogueLua.GetVariable(variableName).AsInt;
      int newValue = Mathf.Clamp(prevValue + increment, minValue, maxValue);

      DialogueLua.SetVariable(variableName, newValue);

      if (prevValue != newValue)
      {
        // Min is checked first, so when minValue equals maxValue only the min branch runs.
        if (newValue == minValue)
        {
          if (!string.IsNullOrEmpty(alertMessageOnMin))
          {
            DialogueManager.ShowAlert(alertMessageOnMin);
          }
          if (runLua && !string.IsNullOrEmpty(luaCodeOnMin))
          {
            Lua.Run(luaCodeOnMin, debugLua);
          }
        }
        else if (newValue == maxValue)
        {
          if (!string.IsNullOrEmpty(alertMessageOnMax))
          {
            DialogueManager.ShowAlert(alertMessageOnMax);
          }
          if (runLua && !string.IsNullOrEmpty(luaCodeOnMax))
          {
            Lua.Run(luaCodeOnMax, debugLua);
          }
        }
      }

      if (UIInterface.Instance != null)
      {
        UIInterface.Instance.QuestTracker.UpdateTracker();
      }
    }
  }
}
