using System;
using System.Collections.Generic;

/// <summary>
/// A pool of plain objects made and freed through delegates: create makes a new object when none
/// is free, free is called as one is handed back, and reuse (may be null) as a freed one is handed
/// out again.
/// </summary>
public class GenericPool<T> where T : class
{
    private readonly Func<T> m_create;
    private readonly Action<T> m_free;
    private readonly Action<T> m_reuse;
    private readonly Stack<T> m_freeObjects = new Stack<T>();

    public GenericPool(Func<T> create, Action<T> free, Action<T> reuse)
    {
        m_create = create;
        m_free = free;
        m_reuse = reuse;
    }

    public T GetObject()
    {
        if (m_freeObjects.Count == 0)
        {
            return m_create();
        }

        T obj = m_freeObjects.Pop();
        if (m_reuse != null)
        {
            m_reuse(obj);
        }
        return obj;
    }

    public void FreeObject(T obj)
    {
        if (m_free != null)
        {
            m_free(obj);
        }
        m_freeObjects.Push(obj);
    }
}
