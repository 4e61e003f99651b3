/*
 * Lets the player take a scene object once. Entering its trigger registers it as the player's
 * interaction target and shows a "Take" prompt when the dialogue condition holds; Interact then
 * fires the harvest event, disables the collider and hides the prompt if this object is still
 * registered.
 */
using UnityEngine;
using Beldavik;

namespace Beldavik.Tests
{
	[RequireComponent(typeof(Collider))]
	public class GameObjectPickup : MonoBehaviour, IIntractableItem 
	{
		[SerializeField]
		private UnityEngine.Events.UnityEvent m_onHarvest;
		
		private PlayerController m_playerController;
		private UI.UIInterface m_uiInterface;

		/// <summary>
		/// Set by Interact and never reset, so the harvest happens at most once.
		/// </summary>
		private bool m_harvested;
		
		public PixelCrushers.DialogueSystem.Condition condition;
		
		// Use this for initialization
		void Start () 
		{
			m_playerController = PlayerController.GetInstance();
			m_uiInterface = m_playerController.UI.GetComponentInChildren<UI.UIInterface>();
			m_harvested = false;
		}
		
		public void Interact ()
		{
			if (!m_harvested)
			{
				m_onHarvest.Invoke();
				m_harvested = true;
				GetComponent<Collider>().enabled = false;
				if( m_playerController.UnregisterInteractionTarget(this) )
				{
					m_uiInterface.HideInteractPrompt();
				}
			}
		}
		
		void OnTriggerEnter(Collider other)
		{
			// Short-circuiting means registration is attempted only after the tag, CanInteract,
			// harvest and condition checks all pass.
			if (other.tag == "Player" && m_playerController.CanInteract 
			    && !m_harvested && condition.IsTrue(m_playerController.transform) && m_playerController.RegisterInteractionTarget(this))
			{
				m_uiInterface.ShowInteractPrompt(); 
				m_uiInterface.SetInteractMessage("Take");
			}
			
		}

		void OnTriggerExit(Collider other)
		{
			if (other.tag == "Player" && m_playerController.UnregisterInteractionTarget(this))
			{
				m_uiInterface.HideInteractPrompt();
			}
		}
	}
}
