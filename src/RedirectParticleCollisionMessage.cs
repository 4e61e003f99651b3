using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Particle collision event redirect.
/// </summary>
public class RedirectParticleCollisionMessage : MonoBehaviour
{
	/// <summary>
	/// A particle collision event.
	/// </summary>
	[System.Serializable]
	public class ParticleCollisionEvent : UnityEvent<GameObject> { }

	/// <summary>
	/// The on particle collision callback.
	/// </summary>
	[SerializeField]
	private ParticleCollisionEvent m_onParticleCollision;

	//////////////////////////////////////////////////////////////////

	/// <summary>
	/// Triggers when a particle system has collided with something.
	/// </summary>
	/// <param name="other">Other game object.</param>
	private void OnParticleCollision(GameObject other)
	{
		// Unity sends this to the object holding the particle system and to the object hit; the
		// event must be assigned in the inspector or it is null here.
		m_onParticleCollision.Invoke(other);
	}
}
