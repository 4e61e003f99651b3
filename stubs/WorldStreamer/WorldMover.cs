// Replacement for World Streamer's WorldMover, written from the game's calls: a floating origin.
// When the tracked player gets further than moveDistance from the origin (on the ground plane), every
// root object of the scene is moved back by the player's offset, and currentMove adds up the moves,
// so that a position less currentMove is where it lies in the unmoved world (the map markers use that).
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldMover : MonoBehaviour
{
	public Transform player;
	public float moveDistance = 1000f;
	public Vector3 currentMove;

	/// <summary>The scene's mover; null where the world is not streamed.</summary>
	public static WorldMover GetInstance()
	{
		return FindObjectOfType<WorldMover>();
	}

	void LateUpdate()
	{
		if (player == null)
		{
			return;
		}

		Vector3 offset = new Vector3(player.position.x, 0f, player.position.z);
		if (offset.magnitude < moveDistance)
		{
			return;
		}

		foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
		{
			root.transform.position -= offset;
		}
		currentMove -= offset;
	}
}
