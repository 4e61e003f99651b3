/*
 * Reports the characters touched by an ice effect's trigger. OnTriggerEnter finds a
 * CharacterHitbox, takes its root's Character and raises m_onCollided, which is the event that
 * Collided adds listeners to.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Skills.Mage
{
	public class IceShattererCollisionHelper : MonoBehaviour
	{
		[Serializable]
		public class IceShattererCollisionEvent : UnityEvent<Character>
		{
		}

		[SerializeField]
		private IceShattererCollisionEvent m_onCollided;

		public event UnityAction<Character> Collided 
		{
			add { m_onCollided.AddListener( value ); }
			remove { m_onCollided.RemoveListener( value ); }
		}

		public void OnTriggerEnter( Collider other )
		{
			CharacterHitbox hitbox = other.GetComponent<CharacterHitbox>();
			// Hitboxes rooted on the player's own object are skipped.
			if( hitbox != null && hitbox.Root != null && hitbox.Root != PlayerController.GetGameObject() )
			{
				Character character = hitbox.Root.GetComponent<Character>();
                if( character != null )
				{
					m_onCollided.Invoke( character );
				}
			}
		}
	}
}
