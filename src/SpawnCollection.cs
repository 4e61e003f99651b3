using UnityEngine;

/// <summary>
/// The named places where the player enters a scene: each spawn location is a child of this object,
/// found by its name (a FastTravelPoint's SpawnLocation, a PlayerSpawner's default).
/// </summary>
public class SpawnCollection : MonoBehaviour
{
	/// <summary>
	/// Gives the pose of the spawn location of that name; both stay null for a name not held here.
	/// </summary>
	public void GetPositionAndRotation(string name, out Vector3? position, out Quaternion? rotation)
	{
		Transform location = string.IsNullOrEmpty(name) ? null : transform.Find(name);

		position = (location != null) ? location.position : (Vector3?)null;
		rotation = (location != null) ? location.rotation : (Quaternion?)null;
	}
}
