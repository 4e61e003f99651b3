/*
 * One-shot harvest point: while the player is inside and may interact, it registers itself and
 * shows a "Harvest" prompt; Interact fires the configured event once, disables its collider and
 * clears the prompt. m_harvested blocks both repeat harvests and later registration.
 */
using Beldavik.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Tests
{
  /// <summary>
  /// The required Collider serves as the interaction trigger.
  /// </summary>
  [RequireComponent(typeof(Collider))]
  public class HealingPlant : MonoBehaviour, IIntractableItem
  {
    [SerializeField]
    private UnityEvent m_onHarvest;

    private PlayerController m_playerController;
    private UIInterface m_uiInterface;

    private bool m_harvested;

    private void Start()
    {
      m_playerController = PlayerController.GetInstance();
      m_uiInterface = UIInterface.Instance;

      m_harvested = false;
    }

    public void Interact()
    {
      if (!m_harvested)
      {
        m_onHarvest.Invoke();
        m_harvested = true;
        // Disabling the collider stops further trigger events, so the player cannot re-enter and
        // register this plant again.
        GetComponent<Collider>().enabled = false;

        if (m_playerController.UnregisterInteractionTarget(this))
        {
          m_uiInterface.HideInteractPrompt();
        }
      }
    }

    private void OnTriggerEnter(Collider other)
    {
      if (other.tag == "Player" &&
        m_playerController.CanInteract &&
        !m_harvested &&
        m_playerController.RegisterInteractionTarget(this))
      {
        m_uiInterface.ShowInteractPrompt();
        m_uiInterface.SetInteractMessage("Harvest");
      }
    }

    private void OnTriggerExit(Collider other)
    {
      if (other.tag == "Player" &&
        m_playerController.UnregisterInteractionTarget(this))
      {
        m_uiInterface.HideInteractPrompt();
      }
    }

  }
}
