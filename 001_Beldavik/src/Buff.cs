using System;

/// <summary>
/// A timed change to a character's stats. The character that owns it applies it when it is added,
/// ticks it, and removes it from the stats once it has expired. A duration of 0 or less never runs
/// out: such a buff lasts until Expire is called.
/// </summary>
public abstract class Buff
{
    public event Action<Buff> Done;

    private float m_duration;
    private float m_elapsed;
    private bool m_isExpired;

    public float Duration
    {
        get { return m_duration; }
        set { m_duration = value; }
    }

    public bool IsExpired
    {
        get { return m_isExpired; }
    }

    public Buff() { }

    public abstract void Apply(CharacterStats characterStats);

    public abstract void Remove(CharacterStats characterStats);

    /// <summary>
    /// Starts the duration again and makes an expired buff live again; its values stay as set.
    /// </summary>
    public void Reset()
    {
        m_elapsed = 0f;
        m_isExpired = false;
    }

    /// <summary>
    /// Ends the buff; Done is raised once, and the owner removes it from the stats.
    /// </summary>
    public void Expire()
    {
        if (!m_isExpired)
        {
            m_isExpired = true;
            if (Done != null)
            {
                Done(this);
            }
        }
    }

    public void Update(float deltaTime)
    {
        m_elapsed += deltaTime;
        if (m_duration > 0f && m_elapsed >= m_duration)
        {
            Expire();
        }
    }
}
