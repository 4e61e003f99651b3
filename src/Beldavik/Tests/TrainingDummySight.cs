/*
 * Raises one event when an object tagged Player enters this trigger and another when it leaves;
 * other colliders are ignored.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Tests
{
  public class TrainingDummySight : MonoBehaviour
  {
    public UnityEvent m_onSightEnter;
    public UnityEvent m_onSightExit;

    private void OnTriggerEnter(Collider other)
    {
      if (other.tag == "Player")
      {
        m_onSightEnter.Invoke();
      }
    }

    private void OnTriggerExit(Collider other)
    {
      if (other.tag == "Player")
      {
        m_onSightExit.Invoke();
      }
    }
  }
}
