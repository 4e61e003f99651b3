/*
 * Grants a quest's reward through the QuestLogWindow under the player's UI, then refreshes the
 * quest tracker for that title. Start logs an error marking the component as deprecated.
 */
using UnityEngine;
using Beldavik.UI;

public class GiveQuestRewardToPlayer : MonoBehaviour {

	void Start () {

		Debug.LogError ("GiveQuestRewardToPlayer script is deprecated. Please use the GiveQuestRewardToPlayer command in the dialogue entry.", gameObject);

	}

    public void GiveReward(string questTitle) {
        PlayerController playerController = PlayerController.GetInstance();
        QuestLogWindow questLogWindow = playerController.UI.GetComponentInChildren<QuestLogWindow>();
        questLogWindow.GiveReward(questTitle);
        UIInterface.Instance.QuestTracker.UpdateTracker(questTitle);
    }

}
