using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gives the actor pushing a character controller.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PushCharacterController : MonoBehaviour
{
	/// <summary>
	/// Push force.
	/// </summary>
	[SerializeField]
	private float m_pushForce;

	/// <summary>
	/// Speed at which force is reduced over time.
	/// </summary>
	[SerializeField]
	private float m_forceReductionSpeed;

	/// <summary>
	/// Maximum alignment offset when a character is jumping on the platform.
	/// </summary>
	[SerializeField]
	private float m_maxOffset;

	/// <summary>
	/// Character controllers currently being pushed.
	/// </summary>
	private List<CharacterController> m_characterControllers;

	/// <summary>
	/// Push force per character.
	/// </summary>
	private List<Vector3> m_forces;

	/// <summary>
	/// The character controller.
	/// </summary>
	private CharacterController m_characterController;

	//////////////////////////////////////////////////////////////////

	/// <summary>
	/// Gets the maximum allowed offset when alignment with the platform while jumping.
	/// </summary>
	/// <value>The maximum offset.</value>
	public float MaxOffset { get { return m_maxOffset; } }

	/// <summary>
	/// Gets the character controller.
	/// </summary>
	/// <value>The character controller.</value>
	public CharacterController CharacterController { get { return m_characterController; } }

	//////////////////////////////////////////////////////////////////

	private void Awake()
	{
		m_characterControllers = new List<CharacterController>();
		m_forces = new List<Vector3>();
		m_characterController = GetComponent<CharacterController>();
	}

	private void Update()
	{
		for (int i = 0; i < m_characterControllers.Count; i++)
		{
			// Forces whose squared length falls to 0.1 or lower, about 0.32 units per second, are
			// dropped.
			if (m_forces[i].sqrMagnitude > 0.1f)
			{
				// character has some velocity, apply to the character controller
				m_characterControllers[i].Move(m_forces[i] * TimeManager.deltaTime);

				// reduce the force
				m_forces[i] = Vector3.MoveTowards(m_forces[i],
												Vector3.zero,
												m_forceReductionSpeed * TimeManager.deltaTime);
			}
			else
			{
				// remove the entry
				m_characterControllers.RemoveAt(i);
				m_forces.RemoveAt(i);
				--i;
			}
		}
	}

	/// <summary>
	/// Notifies the system the character is jumping and landing on top of this platform.
	/// </summary>
	/// <param name="other">Other.</param>
	public void OnWasJumpedOn(CharacterController other)
	{
		// The sign of the dot product picks a side: characters facing along the platform's forward
		// are pushed to its left, and others to its right.
		float dot = Vector3.Dot(transform.forward, other.transform.forward);
		Vector3 force = -transform.right * Mathf.Sign(dot) * m_pushForce;

		Push(other, force);
	}

	//////////////////////////////////////////////////////////////////

	/// <summary>
	/// Receives pushing force.
	/// </summary>
	/// <param name="characterController">Pushed character controller.</param>
	/// <param name="force">Push force.</param>
	private void Push(CharacterController characterController, Vector3 force)
	{
		// A character already being pushed has its force replaced, not added to.
		int index = m_characterControllers.IndexOf(characterController);
		if (index >= 0)
		{
			m_forces[index] = force;
		}
		else
		{
			m_characterControllers.Add(characterController);
			m_forces.Add(force);
		}
	}
}
