/*
 * Interactable trigger that activates a held AI root object and hides itself when used, showing a
 * titled interact prompt while the player is inside. The prompt is shown or hidden only when the
 * player controller's register or unregister call returns true.
 */
using Beldavik.UI;
using UnityEngine;

namespace Beldavik.Tests
{
  public class AISelectionTest : MonoBehaviour, IIntractableItem
  {
    [SerializeField]
    private string m_title;

    [SerializeField]
    private GameObject m_aiRoot;

    private PlayerController m_playerController;
    private UIInterface m_uiInterface;

    private void Start()
    {
      m_playerController = PlayerController.GetInstance();
      m_uiInterface = UIInterface.Instance;
    }

    public void Interact()
    {
      m_aiRoot.SetActive(true);
      // The target is unregistered here directly instead of relying on OnTriggerExit after this
      // object is deactivated.
      gameObject.SetActive(false);

      if (m_playerController.UnregisterInteractionTarget(this))
      {
        m_uiInterface.HideInteractPrompt();
      }
    }

    public void OnTriggerEnter(Collider other)
    {
      if (other.tag == "Player" &&
        m_playerController.CanInteract &&
        m_playerController.RegisterInteractionTarget(this))
      {
        m_uiInterface.ShowInteractPrompt();
        m_uiInterface.SetInteractMessage(m_title);
      }
    }

    public void OnTriggerExit(Collider other)
    {
      if (other.tag == "Player" &&
        m_playerController.UnregisterInteractionTarget(this))
      {
        m_uiInterface.HideInteractPrompt();
      }
    }
  }
}
