/*
 * Drives a door that the player opens and closes through the interaction system, with an optional
 * key lock whose state is saved. Interact fires an animator trigger and puts the door in Opening
 * or Closing. The animation events OnDoorOpened and OnDoorClosed then finish the change and
 * restore the prompt. While the door is Opening or Closing, Interact does nothing. Trigger enter
 * and exit register the door as the player's interaction target, or unregister it, and show or
 * hide the prompt.
 */
using UnityEngine;
using Beldavik.Saving;

public enum DoorState
{
	Open,
	Opening,
	Closing,
	Closed,
}

public class DungeonDoor : MonoBehaviour, IIntractableItem, ISavableComponent {

	/// <summary>
	/// Item the player must hold to unlock the door; Unlock removes it from the inventory.
	/// </summary>
	[SerializeField, ItemID(ItemType.Usable)] private int m_keyID = -1;
	[SerializeField] private bool m_requireKey;

	[SerializeField, Header("Animator")] private Animator m_animator;
	[SerializeField] private string m_openParameter	 = "Open";
	[SerializeField] private string m_closeParameter = "Close";

	private PlayerController m_playerController;
	private Inventory m_playerInventory;
	private Beldavik.UI.UIInterface m_uiInterface;


	/// <summary>
	/// Starts equal to m_requireKey, and Load can overwrite it.
	/// </summary>
	private bool m_isLocked;
	private DoorState m_state;

	private void Awake()
	{
		m_isLocked = m_requireKey;
		m_state = DoorState.Closed;
	}

	private void Start()
	{
		m_playerController = PlayerController.GetInstance ();
		m_playerInventory = m_playerController.GetComponent<Inventory> ();
		m_uiInterface = Beldavik.UI.UIInterface.Instance;
	}

	public void Interact()
	{
		if (m_state == DoorState.Open)
		{
			m_animator.SetTrigger(m_closeParameter);
			m_uiInterface.HideInteractPrompt();
			m_state = DoorState.Closing;

		}
		else if (m_state == DoorState.Closed)
		{
			// Unlocking and opening happen in one interaction: a successful Unlock clears
			// m_isLocked, so the check below opens the door at once.
			if (m_isLocked)
			{
				if (DoesPlayerHaveTheKey())
				{
					Unlock();
				}
			}

			if (!m_isLocked)
			{
				m_animator.SetTrigger(m_openParameter);
				m_uiInterface.HideInteractPrompt();
				m_state = DoorState.Opening;
			}
		}

	}

	private bool DoesPlayerHaveTheKey()
	{
		return m_playerInventory.HasUsableItem(m_keyID);
	}

	private void Unlock()
	{
		// The lock is cleared only when DestroyQuestItem reports success; if it fails, the door
		// stays locked.
		if (m_playerInventory.DestroyQuestItem (m_keyID))
		{
			m_isLocked = false;
		}
	}

	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		// Riding players are ignored, and the prompt appears only when the player controller
		// accepts this door as its interaction target.
		if (other.tag == "Player" && !m_playerController.IsRiding && m_playerController.RegisterInteractionTarget (this))
		{
			m_uiInterface.ShowInteractPrompt();

			if (m_state == DoorState.Open)
			{	
				m_uiInterface.SetInteractMessage ("Close");
			}
			else if (m_state == DoorState.Closed)
			{
				if (m_isLocked)
				{
					// A locked door reads "Unlock" when the key is held and "*Locked*" otherwise.
					m_uiInterface.SetInteractMessage(DoesPlayerHaveTheKey() ? "Unlock" : "*Locked*");
				}
				else
				{
					m_uiInterface.SetInteractMessage ("Open");
				}
			}
		}
	}

    /// <summary>
    /// Raises the trigger exit event.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
		if (other.tag == "Player" && m_playerController.UnregisterInteractionTarget (this))
        {
			m_uiInterface.HideInteractPrompt();
        }
    }

	/// <summary>
	/// Called from animator when the door closing animation has finished
	/// </summary>
	public void OnDoorClosed()
	{
		m_state = DoorState.Closed;

		// The prompt comes back only if the player still targets this door, because Interact hid
		// it when the animation started.
		if (m_playerController.InteractionTarget == this)
		{
			m_uiInterface.ShowInteractPrompt();
			m_uiInterface.SetInteractMessage ("Open");
		}
	}

	/// <summary>
	/// Called from animator when the door opening animation has finished
	/// </summary>
	public void OnDoorOpened()
	{
		m_state = DoorState.Open;

		if (m_playerController.InteractionTarget == this)
		{
			m_uiInterface.ShowInteractPrompt();
			m_uiInterface.SetInteractMessage ("Close");
		}
	}

	#region ISavableComponent Implementation
	
	/// <summary>
	/// Only the lock flag is saved; Awake always starts the door Closed.
	/// </summary>
	public ComponentStorage Save(SavePass savePass)
	{
		return new LockedDoorSaveData()
		{
			savePass = savePass,
			isLocked = this.m_isLocked
		};
	}
	
	public void Load(ComponentStorage storage)
	{
		// Storage of any other type throws an InvalidCastException.
		LockedDoorSaveData data = (LockedDoorSaveData)storage;

		m_isLocked = data.isLocked;
	}
	#endregion //ISavableComponent Implementation
}
