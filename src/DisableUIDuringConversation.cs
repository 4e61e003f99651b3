/*
 * Hides the UI object while a Dialogue System conversation runs and shows it again afterwards. The
 * object is found by name on first need and cached; if it is missing, a warning is logged.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Disables the Beldavik UI while in a conversation.
/// </summary>
public class DisableUIDuringConversation : MonoBehaviour
{
	private GameObject ui;
	private void OnConversationStart(Transform actor)
	{
		SetUI(false);
	}

	private void OnConversationEnd(Transform actor)
	{
		SetUI(true);
	}
	private void SetUI(bool value)
	{
		if (ui == null) ui = GameObject.Find("Mobile_UI(Clone)");
		if (ui == null)
		{
			Debug.LogWarning("Can't find UI to deactivate it.");
		}
		else
		{
			ui.SetActive(value);
		}
	}
}
