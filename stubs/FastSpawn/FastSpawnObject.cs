// Replacement for FastSpawn's FastSpawnObject: the component that marks a prefab the pool kit
// spawns. An instance is free in its pool while its object is inactive; deactivating it returns it.
using UnityEngine;

public class FastSpawnObject : MonoBehaviour
{
}
