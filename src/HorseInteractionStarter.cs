/*
 * Shows a mount prompt while the player is inside this object's trigger and mounts the horse when
 * the interaction is used. The prompt only changes when registering or unregistering with the
 * player succeeds.
 */
using UnityEngine;
using Beldavik;
using Beldavik.UI;

public class HorseInteractionStarter : MonoBehaviour, IIntractableItem {

	private HorseController m_horseController;
	private PlayerController m_playerController;
	private UIInterface m_uiInterface;

	/// <summary>
	/// Clears the prompt when the object is disabled while the player is inside; the null checks
	/// cover a disable before Start ran.
	/// </summary>
	void OnDisable() {
		if (m_uiInterface != null && m_playerController != null && m_playerController.UnregisterInteractionTarget(this)) {
			m_uiInterface.HideInteractPrompt();
		}
	}

	void Start() {
		m_playerController = PlayerController.GetInstance();
		m_uiInterface = UIInterface.Instance;
		m_horseController = GetComponent<HorseController>();
	}

	public void Interact() {
		m_playerController.MountHorse(m_horseController);

		if (m_playerController.UnregisterInteractionTarget(this)) {
			m_uiInterface.HideInteractPrompt();
		}
	}
	
	public void OnTriggerEnter(Collider other) {
		if (other.tag == "Player") {
			if (m_playerController.CanInteract && m_playerController.CanRideHorse && m_playerController.RegisterInteractionTarget(this)) {
				m_uiInterface.ShowInteractPrompt();
				m_uiInterface.SetInteractMessage("Mount");
			}
		}
	}
	
	public void OnTriggerExit(Collider other) {
		if (other.tag == "Player") {
			if (m_playerController.UnregisterInteractionTarget(this)) {
				m_uiInterface.HideInteractPrompt();
			}
		}
	}

	// animator event
	public void SetMountingDirection(int mountingSide) {
		// The integer must match a HorseMountingDirection value, which also indexes the horse's
		// mount spots.
		m_horseController.MountingDirection = (HorseMountingDirection)mountingSide;
	}
}
