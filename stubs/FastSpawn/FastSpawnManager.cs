// Replacement for FastSpawn's FastSpawnManager: the base of a spawner that keeps a pool of
// instances per prefab, written from its caller (SpawnOnTerrain). LoadObjects fills a pool for each
// FastSpawnObject field of the holder; SpawnObject takes a free (inactive) instance from the prefab's
// pool, places and activates it, or gives null when the pool has none free or the prefab has no pool.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class FastSpawnManager : MonoBehaviour
{
    // instances made for each prefab's pool
    public int poolSize = 10;

    readonly Dictionary<FastSpawnObject, List<FastSpawnObject>> m_pools = new Dictionary<FastSpawnObject, List<FastSpawnObject>>();

    /// <summary>Makes the pool of each FastSpawnObject field of the holder: poolSize inactive instances under this object.</summary>
    protected void LoadObjects(object holder)
    {
        if (holder == null) return;
        foreach (FieldInfo field in holder.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            FastSpawnObject prefab = field.GetValue(holder) as FastSpawnObject;
            if (prefab == null || m_pools.ContainsKey(prefab)) continue;
            var pool = new List<FastSpawnObject>();
            for (int i = 0; i < poolSize; i++)
            {
                FastSpawnObject instance = Instantiate(prefab, transform);
                instance.gameObject.SetActive(false);
                pool.Add(instance);
            }
            m_pools[prefab] = pool;
        }
    }

    /// <summary>Places and activates a free instance of the prefab's pool; null when none is free.</summary>
    protected FastSpawnObject SpawnObject(FastSpawnObject prefab, Vector3 position, Quaternion rotation)
    {
        List<FastSpawnObject> pool;
        if (prefab == null || !m_pools.TryGetValue(prefab, out pool)) return null;
        foreach (FastSpawnObject instance in pool)
        {
            if (instance == null || instance.gameObject.activeSelf) continue;
            instance.transform.position = position;
            instance.transform.rotation = rotation;
            instance.gameObject.SetActive(true);
            return instance;
        }
        return null;
    }
}
