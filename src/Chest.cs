/*
 * Runs a lootable chest whose opening is split across animation events. Entering the trigger
 * registers the chest with the player controller and shows a Search prompt. Interact plays the
 * open animation and sound, and the open animation's event creates the container window. Closing
 * that window plays the close animation, whose event clears the open flag so the chest can be used
 * again.
 */
using UnityEngine;
using Beldavik.UI;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(ItemContainer))]
public class Chest : MonoBehaviour, IIntractableItem
{
	[SerializeField]
	private GameObject				m_containerUIPrefab;

	[SerializeField]
	private Animator				m_animator;

	[SerializeField]
	private string					m_openingSoundGroup;

	[SerializeField]
	private string					m_closingSoundGroup;

	private PlayerController		m_playerController = null;
	private UIItemContainerScreen	m_containerWindow = null;
	private UIInterface				m_uiInterface = null;
	private ItemContainer			m_itemContainer;
	/// <summary>
	/// Set by Interact and cleared only by the close animation event, so interacting while opening,
	/// browsing or closing does nothing.
	/// </summary>
	private bool					m_isOpen;

	private void Start()
	{
		m_playerController = PlayerController.GetInstance();
		m_uiInterface = UIInterface.Instance;
		m_itemContainer = GetComponent<ItemContainer>();
		m_isOpen = false;
	}

	public void Interact()
	{
		if (!m_isOpen)
		{
			m_isOpen = true;
			m_animator.SetTrigger("Open");
			MasterAudio.PlaySound(m_openingSoundGroup);
		}
	}

    private void HandleContainerWindowClosed(UIItemContainerScreen cw)
	{
		// Unsubscribes and drops the window so that only the window created by a later opening is
		// handled.
		m_containerWindow.Closed -= HandleContainerWindowClosed;
		m_containerWindow = null;
		m_uiInterface.SetInteractMessage(m_itemContainer.IsEmpty ? "Search(Empty)" : "Search");
		m_animator.SetTrigger("Close");
		MasterAudio.PlaySound(m_closingSoundGroup);
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.tag == "Player" && m_playerController.CanInteract && m_playerController.RegisterInteractionTarget(this))
		{
			m_uiInterface.ShowInteractPrompt();
			m_uiInterface.SetInteractMessage(m_itemContainer.IsEmpty ? "Search(Empty)" : "Search");
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.tag == "Player" && m_playerController.UnregisterInteractionTarget(this))
		{
			m_uiInterface.HideInteractPrompt();
		}
	}

	public void OnChestOpened()
	{
		GameObject uiObject = Instantiate(m_containerUIPrefab);
		m_containerWindow = uiObject.GetComponentInChildren<UIItemContainerScreen>();
		m_containerWindow.SetItemContainer(m_itemContainer);
        m_containerWindow.Closed += HandleContainerWindowClosed;
	}

	public void OnChestClosed()
	{
		m_isOpen = false;
	}
}
