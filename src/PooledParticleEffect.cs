using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A particle effect kept by a Pool. Play starts its particle systems; it expires when Stop is
/// called or its duration from the last Play has passed (a duration of 0 or less plays until
/// Stop), and the pool then frees it.
/// </summary>
public class PooledParticleEffect : MonoBehaviour, IPoolable<PooledParticleEffect>
{
    public event UnityAction<PooledParticleEffect> Expired;

    [SerializeField, MinValue(0f)]
    private float m_duration;

    private bool m_isActive;
    private float m_playTime = -1f;

    public float Duration
    {
        get { return m_duration; }
        set { m_duration = value; }
    }

    private void Update()
    {
        if (m_playTime >= 0f && m_duration > 0f && TimeManager.time >= m_playTime + m_duration)
        {
            Stop();
        }
    }

    public void Play()
    {
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
        {
            particles.Play();
        }
        m_playTime = TimeManager.time;
    }

    /// <summary>
    /// Stops the particles and expires the effect; only the first call after it was taken from the
    /// pool counts.
    /// </summary>
    public void Stop()
    {
        if (m_isActive)
        {
            m_isActive = false;
            m_playTime = -1f;
            foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
            {
                particles.Stop();
            }
            if (Expired != null)
            {
                Expired(this);
            }
        }
    }

    public void OnPooledInstanceCreated()
    {
        m_isActive = false;
    }

    public void OnPooledInstanceRestored()
    {
        gameObject.SetActive(true);
        m_isActive = true;
        m_playTime = -1f;
    }

    public void OnPooledInstanceFreed()
    {
        gameObject.SetActive(false);
    }
}
