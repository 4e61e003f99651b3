using UnityEngine;

using System;
using System.Collections.Generic;

/// <summary>
/// Generic implementation of a game object pool.
/// </summary>
/// <typeparam name="T">Pooled type.</typeparam>
public class Pool<T> : IDisposable where T : MonoBehaviour, IPoolable<T>
{
	/// <summary>
	/// Prefab.
	/// </summary>
	private GameObject m_prefab;

	/// <summary>
	/// A list of inactive objects.
	/// </summary>
	private Queue<T> m_inactiveObjects;

	/// <summary>
	/// A list of active objects.
	/// </summary>
	private List<T> m_activeObjects;

	/// <summary>
	/// True if the pool is disposed.
	/// </summary>
	private bool m_isDisposed;

	//////////////////////////////////////////////////////////////////

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="prefab">Prefab to pool.</param>
	public Pool(GameObject prefab)
	{
		if (prefab == null)
		{
			throw new ArgumentNullException("prefab");
		}

		if (prefab.GetComponent<T>() == null)
		{
			throw new ArgumentException(string.Format("Particle effect prefab does not have a {0} component.",
					typeof(T).Name));
		}

		// initialize
		m_prefab = prefab;
		m_inactiveObjects = new Queue<T>();
		m_activeObjects = new List<T>();

		m_isDisposed = false;
	}

	//////////////////////////////////////////////////////////////////

	/// <summary>
	/// Get the number of active objects in the pool. Objects are considered active if they have
	/// been retrieved from the pool and not freed.
	/// </summary>
	/// <value>The number of active objects in the pool.</value>
	public int ActiveObjectCount { get { return m_activeObjects.Count; } }

	/// <summary>
	/// Returns true if the pool has any active objects, false otherwise.
	/// </summary>
	/// <value>True if the pool has any active objects, false otherwise.</value>
	public bool AnyActiveObjects { get { return m_activeObjects.Count > 0; } }

	//////////////////////////////////////////////////////////////////

	/// <summary>
	/// Gets a free object.
	/// </summary>
	/// <returns>A free object.</returns>
	public T GetObject()
	{
		if (m_isDisposed)
		{
			throw new ObjectDisposedException(string.Empty, "Pool is disposed");
		}

		// Stale entries compare equal to null through Unity's overloaded operator, so destroyed
		// instances are dropped here instead of being reused.
		T obj = null;
		while (m_inactiveObjects.Count > 0 && obj == null)
		{
			// stop as soon as we find a valid object... they may 
			// be destroyed by the system during scene transitions
			obj = m_inactiveObjects.Dequeue();
		}

		// Reached when the queue was empty or held only destroyed objects; the prefab was checked
		// for a T component in the constructor.
		if (obj == null)
		{
			// need to create a new instance
			GameObject go = UnityEngine.Object.Instantiate(m_prefab);
			obj = go.GetComponent<T>();

			// initialize
			obj.OnPooledInstanceCreated();
			// Subscribed once per instance at creation, so a reused object never gets a second
			// handler.
			obj.Expired += HandleInstanceExpired;
		}

		if (obj != null)
		{
			// Restored is called after the object is listed as active, so a handler that expires
			// at once can still remove it.
			m_activeObjects.Add(obj);
			obj.OnPooledInstanceRestored();
		}

		return obj;
	}

	/// <summary>
	/// Frees up all active objects in the pool.
	/// </summary>
	public void FreeAllObjects()
	{
		if (m_isDisposed)
		{
			throw new ObjectDisposedException(string.Empty, "Pool is disposed");
		}

		// Freed is called before the object is queued, and Expired is not raised here, so no item
		// is removed from the list while it is walked.
		for (int i = 0; i < m_activeObjects.Count; ++i)
		{
			m_activeObjects[i].OnPooledInstanceFreed();
			m_inactiveObjects.Enqueue(m_activeObjects[i]);
		}

		m_activeObjects.Clear();
	}

	/// <summary>
	/// Disposes the object pool and cleans up memory references.
	/// </summary>
	public void Dispose()
	{
		// A second call does nothing; after disposal GetObject and FreeAllObjects throw.
		if (m_isDisposed == false)
		{
			while (m_inactiveObjects.Count > 0)
			{
				T inactive = m_inactiveObjects.Dequeue();
				// Skips instances Unity has already destroyed, such as after a scene change.
				if (inactive != null)
				{
					inactive.Expired -= HandleInstanceExpired;
					GameObject.Destroy(inactive.gameObject);
				}
			}

			for (int i = 0; i < m_activeObjects.Count; ++i)
			{
				m_activeObjects[i].Expired -= HandleInstanceExpired;
				GameObject.Destroy(m_activeObjects[i].gameObject);
			}
			m_activeObjects.Clear();

			m_isDisposed = true;
		}
	}

	/// <summary>
	/// Executes a function for all active objects.
	/// </summary>
	/// <param name="action">Action.</param>
	public void ForEachActiveObject(Action<T> action)
	{
		// Walks a copy of the list, so an object that expires during the action does not cause
		// the next item to be skipped.
		T[] activeObjects = m_activeObjects.ToArray();
		for (int i = 0; i < activeObjects.Length; ++i)
		{
			action.Invoke(activeObjects[i]);
		}
	}

	/// <summary>
	/// Handles the instance expired callback.
	/// </summary>
	/// <param name="obj">Expiring object.</param>
	private void HandleInstanceExpired(T obj)
	{
		// on expire, move back to the inactive objects list
		obj.OnPooledInstanceFreed();
		// An object that expires twice is queued twice as inactive, since Remove failing is not
		// checked.
		m_activeObjects.Remove(obj);
		m_inactiveObjects.Enqueue(obj);
	}
}
