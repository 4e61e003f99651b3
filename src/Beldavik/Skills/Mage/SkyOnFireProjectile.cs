using UnityEngine;
using UnityEngine.Events;


namespace Beldavik.Skills.Mage
{
    /// <summary>
    /// Controller for the Sky On Fire projectile prefab.
    /// </summary>
    public class SkyOnFireProjectile : MonoBehaviour, IPoolable<SkyOnFireProjectile>
    {
        #region Delegates

        /// <summary>
        /// Delegate for event CollisionDelegate
        /// </summary>
        /// <param name="projectile">SkyOnFireProjectile instance sending the event</param>
        /// <param name="other">Other object involved in the collision with this projectile</param>
        public delegate void CollisionDelegate(SkyOnFireProjectile projectile, GameObject other);

        #endregion
        #region Events

        /// <summary>
        /// Called when a collision occurs involving this projectile.
        /// </summary>
        public event CollisionDelegate Collided;

        /// <summary>
        /// Called when this projectile expires.
        /// </summary>
        public event UnityAction<SkyOnFireProjectile> Expired;

        #endregion
        #region Serialized fields
        /// <summary>
        /// Local direction of travel; Update rotates it by the current rotation and scales by
        /// m_speed, so a non-unit vector also scales the effective speed.
        /// </summary>
        [SerializeField]
        private Vector3 m_relativeDirection;

        /// <summary>
        /// Speed of the projectile in world units/second.
        /// </summary>
        [SerializeField]
        private float m_speed;

        /// <summary>
        /// Time in seconds before the projectile is destroyed. The timer starts when it is released
        /// to the pool (OnRelease()). If <= 0, the projectile won't expire and has to be destroyed
        /// by another script.
        /// </summary>
        [SerializeField]
        private float m_lifespan;

        [SerializeField, Header("Events")]
        private UnityEvent m_onReleased;
        [SerializeField]
        private UnityEvent m_onPooledInstanceCreated;
        [SerializeField]
        private UnityEvent m_onPooledInstanceRestored;
        [SerializeField]
        private UnityEvent m_onPooledInstanceFreed;
        #endregion
        #region Inherited methods
        #region MonoBehaviour methods

        /// <summary>
        /// Character that fired the projectile; while null, every character hitbox is ignored and
        /// only non-character colliders can hit.
        /// </summary>
        private Character m_attacker;
        /// <summary>
        /// Time the projectile was released, or -1 while pooled or never released; a negative value
        /// disables the lifespan check.
        /// </summary>
        private float m_restoreTime;

        private void Awake()
        {
            m_attacker = null;
            m_restoreTime = -1f;
        }

        private void OnDestroy()
        {
            // Expired is raised on destroy too, so listeners are notified even when the object is
            // removed without expiring normally.
            RaiseExpiredEvent();
        }

        private void Update()
        {
            // Move in relative direction.
            transform.position += transform.rotation * m_relativeDirection * m_speed * TimeManager.deltaTime;

            // Expire when lifespan is over.
            if (m_restoreTime >= 0f && TimeManager.time >= m_restoreTime + m_lifespan)
            {
                // Expired is raised again on every frame after the lifespan ends, until a listener
                // frees the instance or resets m_restoreTime.
                RaiseExpiredEvent();
            }
        }
        #endregion
        #endregion

        #region Public methods

        /// <summary>
        /// Sets the character who fired this projectile. Called externally.
        /// </summary>
        /// <param name="attacker"></param>
        public void SetAttacker(Character attacker)
        {
            m_attacker = attacker;
        }

        /// <summary>
        /// Unity method when collisions happen.
        /// </summary>
        /// <param name="other"></param>
        public void OnTriggerEnter(Collider other)
        {
            // A collider without a CharacterHitbox is treated as background and always counts as a
            // hit.
            CharacterHitbox otherHitBox = other.GetComponent<CharacterHitbox>();
            GameObject otherCharacter = null;
            bool otherIsValidTarget = false;

            if (otherHitBox != null)
            {
                // Hit a collider with a character hitbox.
                if (m_attacker != null && otherHitBox.Root != m_attacker.gameObject)
                {
                    otherIsValidTarget = true;
                    otherCharacter = otherHitBox.Root;
                }
            }
            else
            {
                // Hit another collider type (background).
                otherIsValidTarget = true;
                otherCharacter = other.gameObject;
            }

            if (otherIsValidTarget)
            {
                // Send colision event?
                if (Collided != null)
                {
                    // For character hits the hitbox root is passed, not the collider's own object,
                    // so listeners get the whole character.
                    Collided(this, otherCharacter);
                }
                // Any valid hit expires the projectile, so it hits at most once per flight as long
                // as the Expired listener frees it.
                RaiseExpiredEvent();
            }
        }
        #region IPoolable<SkyOnFireProjectile> interface methods

        public void OnRelease()
        {
            m_onReleased.Invoke();
            // Starts the lifespan timer; with m_lifespan 2 and release at time 10, expiry begins
            // at time 12.
            m_restoreTime = TimeManager.time;
        }

        public void OnPooledInstanceCreated()
        {
            m_onPooledInstanceCreated.Invoke();
            // Clears the attacker and timer so a fresh instance does not expire or hit before it
            // is released again.
            m_attacker = null;
            m_restoreTime = -1f;
        }

        public void OnPooledInstanceRestored()
        {
            m_onPooledInstanceRestored.Invoke();
            // Reactivated before the state reset, so Update can run again once OnRelease sets the
            // restore time.
            gameObject.SetActive(true);
            m_attacker = null;
            m_restoreTime = -1f;
        }

        public void OnPooledInstanceFreed()
        {
            m_onPooledInstanceFreed.Invoke();
            gameObject.SetActive(false);
        }
        #endregion
        #endregion

        #region Private methods

        /// <summary>
        /// Raises the Expired event.
        /// </summary>
        private void RaiseExpiredEvent()
        {
            if (Expired != null)
            {
                Expired(this);
            }
        }
        #endregion
    }
}
