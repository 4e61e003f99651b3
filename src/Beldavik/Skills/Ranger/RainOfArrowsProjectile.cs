/*
 * Arrow projectile that decides its hit once, at firing time. OnFired sphere-casts straight down
 * from m_raycastOrigin over m_raycastLength against m_collisionMask. It raises Collided with the
 * first hit hitbox's character unless that character is the attacker. OnExpired clears the
 * attacker and raises Destroyed so that listeners can detach.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Beldavik.Skills.Ranger
{
    public class RainOfArrowsProjectile : MonoBehaviour, IAttackStatus
    {
        public delegate void CollisionDelegate(RainOfArrowsProjectile projectile, Character character);

        public event CollisionDelegate Collided;
        public event UnityAction<RainOfArrowsProjectile> Destroyed;

        [SerializeField] private Transform m_raycastOrigin;
        [SerializeField] private float m_raycastLength;
        [SerializeField] private float m_collisionRadius;
        [SerializeField] private LayerMask m_collisionMask;

        private Character m_attacker;

        public void SetAttacker(Character attacker)
        {
            m_attacker = attacker;
        }

        public void OnFired()
        {
            RaycastHit hitInfo;
            Character hitCharacter = null;

            // guideline is bottom of the arrow.
            Debug.DrawRay(m_raycastOrigin.position, -Vector3.up * m_raycastLength, Color.white, 0.5f);

            if (Physics.SphereCast(m_raycastOrigin.position, m_collisionRadius, -Vector3.up, out hitInfo, m_raycastLength, m_collisionMask))
            {
                CharacterHitbox hitbox = hitInfo.collider.GetComponent<CharacterHitbox>();

                // When no attacker has been set through SetAttacker, no hit is reported.
                if (hitbox != null && m_attacker != null && hitbox.Character != m_attacker)
                {
                    hitCharacter = hitbox.Character;
                }
            }

            if (hitCharacter != null && Collided != null)
            {
                Collided(this, hitCharacter);
            }
        }

        public void OnRestored()
        {
        }

        public void OnExpired()
        {
            // Cleared on expiry, so the next use of this projectile starts without an attacker.
            m_attacker = null;

            if (Destroyed != null)
            {
                Destroyed(this);
            }
        }
    }
}
