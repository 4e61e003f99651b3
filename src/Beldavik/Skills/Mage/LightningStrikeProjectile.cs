/*
 * Drives one pooled lightning projectile, whose collider is on only between OnFired and OnExpired.
 * Each trigger entry raises Collided with the hit character, or null, and an impact point.
 * OnExpired clears the attacker and raises Destroyed.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Skills.Mage
{
	public class LightningStrikeProjectile : MonoBehaviour, IAttackStatus
    {
		public delegate void CollisionDelegate( LightningStrikeProjectile projectile, Character character, Vector3 position );

		[SerializeField]
		private SphereCollider m_collider;

		[SerializeField]
		private UnityEvent m_onCollided;


		public event CollisionDelegate Collided;
		public event UnityAction<LightningStrikeProjectile> Destroyed;

		private Character m_attacker;

		private void Awake()
		{
			// Starts off so that a spawned but unfired instance triggers nothing.
			m_collider.enabled = false;
		}

		public void SetAttacker( Character attacker )
		{
			m_attacker = attacker;
		}

		public void OnTriggerEnter( Collider other )
		{
			CharacterHitbox hitbox = other.GetComponent<CharacterHitbox>();
			Character character = null;

            // The character stays null for non-hitboxes, when no attacker is set, or when the
            // hitbox belongs to the attacker.
            if ( hitbox != null && m_attacker != null && hitbox.Character != m_attacker )
			{
				character = hitbox.Character;
            }

            // The reported impact point is half the collider radius below its centre. Collided is
            // only invoked while a subscriber is attached.
            Collided?.Invoke( this, character, m_collider.transform.position - Vector3.up * (m_collider.radius * 0.5f) );
            m_onCollided.Invoke();
        }

        public void OnFired()
		{
			m_collider.enabled = true;
		}
		public void OnRestored() { }

		public void OnExpired()
		{
			// Cleared so a reused instance reports no characters until SetAttacker is called
			// again.
			m_attacker = null;
			m_collider.enabled = false;

			if( Destroyed != null )
			{
				Destroyed( this );
			}
		}
	}
}
