using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Basic trigger enter / exit redirector.
/// </summary>
public class RedirectTriggerEvent : MonoBehaviour
{
	/// <summary>
	/// A trigger event.
	/// </summary>
	[System.Serializable]
	public class TriggerEvent : UnityEvent<Collider> { }

	/// <summary>
	/// The on trigger entered callback.
	/// </summary>
	[SerializeField]
	private TriggerEvent m_onTriggerEnter;

	/// <summary>
	/// The on trigger exit callback.
	/// </summary>
	[SerializeField]
	private TriggerEvent m_onTriggerExit;

	/// <summary>
	/// Raised when a game object is entering the trigger.
	/// </summary>
	public event UnityAction<Collider> Enter
	{
		// Listeners added in code are kept at runtime only and do not show in the inspector.
		add { m_onTriggerEnter.AddListener(value); }
		remove { m_onTriggerEnter.RemoveListener(value); }
	}

	/// <summary>
	/// Raised when a game object is exiting the trigger.
	/// </summary>
	public event UnityAction<Collider> Exit
	{
		add { m_onTriggerExit.AddListener(value); }
		remove { m_onTriggerExit.RemoveListener(value); }
	}

	//////////////////////////////////////////////////////////////////

	private void Awake()
	{
		// ensure the events are initialized
		if (m_onTriggerEnter == null)
		{
			m_onTriggerEnter = new TriggerEvent();
		}

		if (m_onTriggerExit == null)
		{
			m_onTriggerExit = new TriggerEvent();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		m_onTriggerEnter.Invoke(other);
	}

	private void OnTriggerExit(Collider other)
	{
		m_onTriggerExit.Invoke(other);
	}
}
