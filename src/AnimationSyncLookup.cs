using System;
using UnityEngine;

/// <summary>
/// Pairs an opponent's attack clips with the reaction (a hit or a block ID) that plays in step
/// with each of them.
/// </summary>
[CreateAssetMenu(menuName = "Animation Sync Lookup")]
public class AnimationSyncLookup : ScriptableObject
{
    [Serializable]
    public class Entry
    {
        public string clipID;
        public int id;
    }

    [SerializeField]
    private Entry[] m_entries;

    /// <summary>
    /// The ID paired with the clip, or the default when the clip has no entry.
    /// </summary>
    public int Lookup(string clipID, int defaultValue = -1)
    {
        foreach (Entry entry in m_entries)
        {
            if (entry.clipID == clipID)
                return entry.id;
        }

        return defaultValue;
    }
}
