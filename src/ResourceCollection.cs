using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Resource collection.
/// </summary>
[CreateAssetMenu(fileName = "New Resource Collection", menuName = "Contoso Studio/Resource Collection")]
public class ResourceCollection : ScriptableObject
{
	/// <summary>
	/// Resource class.
	/// </summary>
	[System.Serializable]
	private class Resource
	{
		/// <summary>
		/// The resource object.
		/// </summary>
		public Object asset;

		/// <summary>
		/// Resource unique identifier.
		/// </summary>
		public string id;
	}

	/// <summary>
	/// Serialized resources.
	/// </summary>
	[SerializeField]
	private List<Resource> m_resources;

	/// <summary>
	/// Quick resource lookup.
	/// </summary>
	private Dictionary<string, Resource> m_resourceLookup;

	//////////////////////////////////////////////////////////////////

	/// <summary>
	/// Gets a resource by identifier.
	/// </summary>
	/// <returns>The resource.</returns>
	/// <param name="id">Resource unique identifier.</param>
	public Object GetResource(string id)
	{
		// The lookup is rebuilt when the list length changes; an edited id at the same count is
		// not seen.
		if (m_resourceLookup == null || m_resourceLookup.Count != m_resources.Count)
		{
			BuildResourceLookup();
		}

		Resource resource = null;
		if (m_resourceLookup.TryGetValue(id, out resource))
		{
			return resource.asset;
		}

		return null;
	}

	/// <summary>
	/// Gets a resource by identifier.
	/// </summary>
	/// <returns>The resource.</returns>
	/// <param name="id">Resource unique identifier.</param>
	public T GetResource<T>(string id) where T : Object
	{
		if (m_resourceLookup == null || m_resourceLookup.Count != m_resources.Count)
		{
			BuildResourceLookup();
		}

		Resource resource = null;
		// An asset of another type returns null rather than throwing.
		if (m_resourceLookup.TryGetValue(id, out resource) && resource.asset is T)
		{
			return resource.asset as T;
		}

		return null;
	}

	/// <summary>
	/// Builds the resource lookup.
	/// </summary>
	private void BuildResourceLookup()
	{
		if (m_resourceLookup == null)
		{
			m_resourceLookup = new Dictionary<string, Resource>();
		}
		else
		{
			m_resourceLookup.Clear();
		}

		for (int i = 0; i < m_resources.Count; ++i)
		{
			// Dictionary.Add throws on a duplicate id and on a null id, so every id must be unique
			// and set.
			m_resourceLookup.Add(m_resources[i].id, m_resources[i]);
		}
	}
}
