using System.Collections;
using UnityEngine;

/// <summary>
/// The dissolve of a body leaving the world: it runs for its duration once played, unless stopped.
/// </summary>
public class DisolveBodyEffect : MonoBehaviour
{
    [SerializeField]
    private float m_duration = 2f;

    private Coroutine m_dissolve;

    public bool IsDissolving { get; private set; }

    public void Play()
    {
        Stop();
        IsDissolving = true;
        m_dissolve = StartCoroutine(Dissolve());
    }

    public void Stop()
    {
        if (m_dissolve != null)
        {
            StopCoroutine(m_dissolve);
            m_dissolve = null;
        }
        IsDissolving = false;
    }

    private IEnumerator Dissolve()
    {
        yield return new WaitForSeconds(m_duration);
        m_dissolve = null;
        IsDissolving = false;
    }
}
