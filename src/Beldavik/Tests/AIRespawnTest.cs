/*
 * Interactable trigger that hides itself when used, spawns a copy of each template, and reappears
 * once every spawned character has run out of health. The interact prompt is shown only when
 * registering with the player controller succeeds, and hidden only when unregistering succeeds.
 */
using Beldavik.UI;
using UnityEngine;

namespace Beldavik.Tests
{
  public class AIRespawnTest : MonoBehaviour, IIntractableItem
  {
    [SerializeField]
    private string m_title;

    [SerializeField]
    private GameObject[] m_templates;

    private PlayerController m_playerController;
    private UIInterface m_uiInterface;

    /// <summary>
    /// Count of spawned characters still subscribed to HealthDepleted; only a decrement to zero
    /// reactivates this object.
    /// </summary>
    private int m_activeInstances;

    private void Start()
    {
      m_playerController = PlayerController.GetInstance();
      m_uiInterface = UIInterface.Instance;
      m_activeInstances = 0;
    }

    public void Interact()
    {
      // With an empty template array nothing spawns, so the count stays 0 and this object is never
      // reactivated.
      gameObject.SetActive(false);

      foreach (GameObject template in m_templates)
      {
        Spawn(template);
      }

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

    private void Spawn(GameObject template)
    {
      GameObject instance = Instantiate(template);
      // The copy takes the template's pose, so each template's placement sets where its copy
      // appears.
      instance.transform.position = template.transform.position;
      instance.transform.rotation = template.transform.rotation;
      instance.SetActive(true);

      // Each template must carry a Character component for the death handler to be attached.
      Character character = instance.GetComponent<Character>();
      character.HealthDepleted += HandleInstanceDead;
      m_activeInstances++;
    }

    private void HandleInstanceDead(Character character)
    {
      // The handler is removed before counting down, so one character is counted once. Example:
      // three spawns go 3, 2, 1, 0, and only the last death reactivates this object.
      character.HealthDepleted -= HandleInstanceDead;
      m_activeInstances--;

      if (m_activeInstances == 0)
      {
        gameObject.SetActive(true);
      }
    }

  }
}
