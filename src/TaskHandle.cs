/*
 * Wraps a coroutine so its state can be known. The handle starts the coroutine on its runner at
 * once, and IsRunning turns false when the coroutine ends or is killed.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine started through TaskManager: it can be waited on (Coroutine) and stopped (Kill).
/// </summary>
public class TaskHandle
{
    private MonoBehaviour m_runner;
    private Coroutine m_coroutine;
    private bool m_isRunning;

    public bool IsRunning
    {
        get { return m_isRunning; }
    }

    public Coroutine Coroutine
    {
        get { return m_coroutine; }
    }

    internal TaskHandle(MonoBehaviour runner, IEnumerator routine)
    {
        m_runner = runner;
        m_isRunning = true;
        m_coroutine = runner.StartCoroutine(Run(routine));
    }

    /// <summary>
    /// Only the first call has an effect, and a destroyed runner is not asked to stop.
    /// </summary>
    public void Kill()
    {
        if (m_isRunning)
        {
            m_isRunning = false;
            if (m_runner != null)
            {
                m_runner.StopCoroutine(m_coroutine);
            }
        }
    }

    private IEnumerator Run(IEnumerator routine)
    {
        // The routine is stepped here so the flag can end the loop, and so the flag is cleared
        // when the routine finishes on its own.
        while (m_isRunning && routine.MoveNext())
        {
            yield return routine.Current;
        }
        m_isRunning = false;
    }
}
