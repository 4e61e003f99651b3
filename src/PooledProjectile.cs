using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A projectile kept by a Pool. Its components hear of it as messages: OnRestored when it is taken
/// from the pool, OnFired when it is fired and OnExpired when it is done. It expires after its
/// lifespan from the shot, or when Expire is called (on a hit, for one); the pool then frees it.
/// </summary>
public class PooledProjectile : MonoBehaviour, IPoolable<PooledProjectile>
{
    public event UnityAction<PooledProjectile> Expired;

    /// <summary>
    /// Seconds from the shot until the projectile expires; 0 or less keeps it until Expire.
    /// </summary>
    [SerializeField, MinValue(0f)]
    private float m_lifespan;

    private bool m_isActive;
    private bool m_isFiring;
    private float m_fireTime = -1f;

    private void Update()
    {
        if (m_fireTime >= 0f && m_lifespan > 0f && TimeManager.time >= m_fireTime + m_lifespan)
        {
            Expire();
        }
    }

    public void OnFired()
    {
        // The message reaches this method too; the flag stops it there.
        if (m_isFiring)
        {
            return;
        }

        m_fireTime = TimeManager.time;
        m_isFiring = true;
        SendMessage("OnFired", SendMessageOptions.DontRequireReceiver);
        m_isFiring = false;
    }

    /// <summary>
    /// Ends the projectile, fired or still held, so the pool takes it back. Only the first call
    /// after it was taken from the pool counts.
    /// </summary>
    public void Expire()
    {
        if (m_isActive)
        {
            m_isActive = false;
            m_fireTime = -1f;
            SendMessage("OnExpired", SendMessageOptions.DontRequireReceiver);
            if (Expired != null)
            {
                Expired(this);
            }
        }
    }

    public void OnPooledInstanceCreated()
    {
        m_isActive = false;
        m_fireTime = -1f;
    }

    public void OnPooledInstanceRestored()
    {
        gameObject.SetActive(true);
        m_isActive = true;
        m_fireTime = -1f;
        SendMessage("OnRestored", SendMessageOptions.DontRequireReceiver);
    }

    public void OnPooledInstanceFreed()
    {
        gameObject.SetActive(false);
    }
}
