/*
 * Moves a projectile along its facing once fired, keeping its collider off until OnFired and again
 * after OnExpired, which returns it to an inert state.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ArrowController : MonoBehaviour, IProjectileController
{
	[SerializeField]
	[FormerlySerializedAs("relativeDirection")]
	private Vector3 m_direction;

	[SerializeField]
	[FormerlySerializedAs("speed")]
	private float m_speed;

	private Collider m_collider;
	private Character m_attacker;
	private bool m_hasBeenReleased;

	public Character Attacker => m_attacker;

	private void Awake()
	{
		m_collider = GetComponent<Collider>();
		m_collider.enabled = false;
		m_hasBeenReleased = false;
	}

	private void Update()
	{
		if (m_hasBeenReleased)
		{
			// The direction is local and is rotated into world space every frame, so with the
			// defaults (forward, speed 1) the arrow advances one unit along its facing per unit of
			// deltaTime.
			transform.position += transform.rotation * m_direction * m_speed * TimeManager.deltaTime;
		}
	}

	public void SetAttacker(Character attacker)
	{
		m_attacker = attacker;
	}

	public void OnFired()
	{
		m_hasBeenReleased = true;
		m_collider.enabled = true;
	}

	public void OnRestored()
	{
	}

	public void OnExpired()
	{
		m_hasBeenReleased = false;
		m_collider.enabled = false;
		m_attacker = null;
	}

	private void Reset()
	{
		m_direction = Vector3.forward;
		m_speed = 1.0f;
	}
}
