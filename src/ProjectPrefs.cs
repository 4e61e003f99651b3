using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Project settings bundle.
/// </summary>
[CreateAssetMenu(fileName = "New Project Prefs", menuName = "Contoso Studio/ProjectPrefs")]
public class ProjectPrefs : ScriptableObject, ISerializationCallbackReceiver
{
	/// <summary>
	/// Serialized project data.
	/// </summary>
	[SerializeField, HideInInspector]
	private byte[] m_serializedData;

	/// <summary>
	/// A lookup of all project level settings.
	/// </summary>
	private Dictionary<string, object> m_data;

	/// <summary>
	/// The binary formatter.
	/// </summary>
	private BinaryFormatter m_binaryFormatter;

	/// <summary>
	/// The instance.
	/// </summary>
	private static ProjectPrefs m_instance;

	/// <summary>
	/// Gets the binary formatter.
	/// </summary>
	/// <value>The binary formatter.</value>
	private BinaryFormatter BinaryFormatter
	{
		// Created on first use because the formatter is not serialized with the asset.
		get
		{
			if (m_binaryFormatter == null)
			{
				m_binaryFormatter = new BinaryFormatter();
			}

			return m_binaryFormatter;
		}
	}

	//////////////////////////////////////////////////////////////////

	/// <summary>
	/// Sets a boolean variable.
	/// </summary>
	/// <param name="key">Variable name.</param>
	/// <param name="value">False or true.</param>
	public static void SetBool(string key, bool value)
	{
		ProjectPrefs.Set(key, value);
	}

	/// <summary>
	/// Sets a integer variable.
	/// </summary>
	/// <param name="key">Variable name.</param>
	/// <param name="value">Integer value.</param>
	public static void SetInt(string key, int value)
	{
		ProjectPrefs.Set(key, value);
	}

	/// <summary>
	/// Sets a floating point variable.
	/// </summary>
	/// <param name="key">Variable name.</param>
	/// <param name="value">Floating point value.</param>
	public static void SetFloat(string key, float value)
	{
		ProjectPrefs.Set(key, value);
	}

	/// <summary>
	/// Sets a string variable.
	/// </summary>
	/// <param name="key">Variable name.</param>
	/// <param name="value">String value.</param>
	public static void SetString(string key, string value)
	{
		ProjectPrefs.Set(key, value);
	}

	/// <summary>
	/// Gets a boolean variable.
	/// </summary>
	/// <returns>Variable value, or default value if not found.</returns>
	/// <param name="key">Variable name.</param>
	/// <param name="defValue">Default value.</param>
	public static bool GetBool(string key, bool defValue = false)
	{
		return ProjectPrefs.Get(key, defValue);
	}

	/// <summary>
	/// Gets a integer variable.
	/// </summary>
	/// <returns>Variable value, or default value if not found.</returns>
	/// <param name="key">Variable name.</param>
	/// <param name="defValue">Default value.</param>
	public static int GetInt(string key, int defValue = 0)
	{
		return ProjectPrefs.Get(key, defValue);
	}

	/// <summary>
	/// Gets a floating point variable value.
	/// </summary>
	/// <returns>Variable value, or default value if not found.</returns>
	/// <param name="key">Variable name.</param>
	/// <param name="defValue">Default value.</param>
	public static float GetFloat(string key, float defValue = 0f)
	{
		return ProjectPrefs.Get(key, defValue);
	}

	/// <summary>
	/// Gets a string value.
	/// </summary>
	/// <returns>Variable value, or default value if not found.</returns>
	/// <param name="key">Variable name.</param>
	/// <param name="defValue">Default value.</param>
	public static string GetString(string key, string defValue = null)
	{
		return ProjectPrefs.Get(key, defValue);
	}

	/// <summary>
	/// Keys are added or overwritten; the call does nothing when no asset named ProjectPrefs is in
	/// a Resources folder.
	/// </summary>
	private static void Set(string key, object value)
	{
		ProjectPrefs.EnsureInstance();
		if (m_instance != null && m_instance.m_data != null)
		{
			if (m_instance.m_data.ContainsKey(key))
			{
				m_instance.m_data[key] = value;
			}
			else
			{
				m_instance.m_data.Add(key, value);
			}
		}
	}

	/// <summary>
	/// A stored value of a different type returns defValue, so GetInt on a key set by SetFloat
	/// gives the default.
	/// </summary>
	private static T Get<T>(string key, T defValue)
	{
		ProjectPrefs.EnsureInstance();
		if (m_instance != null && m_instance.m_data != null)
		{
			object value = null;
			if (m_instance.m_data.TryGetValue(key, out value) && value is T)
			{
				return (T)value;
			}
		}

		return defValue;
	}

	/// <summary>
	/// Resources.Load runs on every Get and Set, so the static field only holds the last result.
	/// </summary>
	private static void EnsureInstance()
	{
		// load the object
		ProjectPrefs.m_instance = Resources.Load<ProjectPrefs>("ProjectPrefs");
	}

	/// <summary>
	/// Unity calls this when saving the asset; the dictionary is kept as a byte array because Unity
	/// cannot serialize a Dictionary of object values.
	/// </summary>
	public void OnBeforeSerialize()
	{
		try
		{
			using (MemoryStream stream = new MemoryStream())
			{
				this.BinaryFormatter.Serialize(stream, m_data);
				m_serializedData = stream.ToArray();
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
			Debug.LogError("Failed to serialize project preferences");

			// A failed write clears the stored bytes, so the next load starts from an empty
			// dictionary.
			m_serializedData = null;
		}
	}

	public void OnAfterDeserialize()
	{
		// An empty or missing byte array gives an empty dictionary rather than null, so Get and
		// Set keep working on a new asset.
		if (m_serializedData != null &&
			m_serializedData.Length > 0)
		{
			try
			{
				using (MemoryStream stream = new MemoryStream(m_serializedData))
				{
					// A payload that is not this dictionary type leaves m_data null, and Get and
					// Set then do nothing.
					m_data = this.BinaryFormatter.Deserialize(stream) as Dictionary<string, object>;
				}
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
				Debug.LogError("Failed to deserialize project preferences");

				m_data = new Dictionary<string, object>();
			}
		}
		else
		{
			m_data = new Dictionary<string, object>();
		}
	}

	/// <summary>
	/// Called by the editor when the asset is created or reset from the inspector.
	/// </summary>
	private void Reset()
	{
		m_serializedData = null;
		m_data = new Dictionary<string, object>();
	}
}
