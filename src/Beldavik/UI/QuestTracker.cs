using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    /// <summary>
    /// The HUD's quest tracker: a line for each active quest of the Dialogue System's quest log, its
    /// title and then its description. The lines are read again when asked, for every quest or for one,
    /// and each time the HUD is shown (a message to the hidden HUD reaches nobody).
    /// </summary>
    public class QuestTracker : MonoBehaviour
    {
        [SerializeField]
        private Text m_text;

        private SortedDictionary<string, string> m_entries = new SortedDictionary<string, string>(System.StringComparer.Ordinal);

        private void OnEnable()
        {
            UpdateTracker();
        }

        public void UpdateTracker()
        {
            m_entries.Clear();
            foreach (string questTitle in QuestLog.GetAllQuests())
            {
                m_entries[questTitle] = GetEntry(questTitle);
            }
            ShowEntries();
        }

        /// <summary>
        /// Reads that quest's entry again; it goes once the quest is no longer active.
        /// </summary>
        public void UpdateTracker(string questTitle)
        {
            if (QuestLog.GetQuestState(questTitle) == QuestLog.ActiveStateString)
            {
                m_entries[questTitle] = GetEntry(questTitle);
            }
            else
            {
                m_entries.Remove(questTitle);
            }
            ShowEntries();
        }

        private static string GetEntry(string questTitle)
        {
            string description = QuestLog.GetQuestDescription(questTitle);
            return string.IsNullOrEmpty(description) ? questTitle : questTitle + "\n" + description;
        }

        private void ShowEntries()
        {
            m_text.text = string.Join("\n", m_entries.Values);
        }
    }
}
