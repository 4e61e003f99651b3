using System;
using UnityEngine;

namespace Beldavik.UI
{
    /// <summary>
    /// The quest log's window under the player's UI. Here only the rewards: each quest's title with
    /// the experience that finishing it gives, set in the inspector.
    /// </summary>
    public class QuestLogWindow : MonoBehaviour
    {
        [Serializable]
        public class QuestReward
        {
            public string questTitle;
            public int experience;
        }

        [SerializeField]
        private QuestReward[] m_rewards = new QuestReward[0];

        /// <summary>
        /// Gives the player the reward of the quest with this title; a quest with no reward listed
        /// gives nothing.
        /// </summary>
        public void GiveReward(string questTitle)
        {
            QuestReward reward = Array.Find(m_rewards, r => r.questTitle == questTitle);
            if (reward != null)
            {
                PlayerController.GetInstance().Character.GainXP(reward.experience);
            }
        }
    }
}
