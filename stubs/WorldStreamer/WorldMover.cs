// Replacement for World Streamer's WorldMover, written from the game's calls: a floating origin.
// When the tracked player gets further than moveDistance from the origin (on the ground plane), the
// player and the streamed world that the scene hands it are moved back by the player's offset, and
// currentMove adds up the moves, so that a position less currentMove is where it lies in the unmoved
// world (the map markers use that). Whatever it is not handed stays where it was put.
using UnityEngine;

public class WorldMover : MonoBehaviour
{
	public Transform player;
	public float moveDistance = 1000f;
	public Vector3 currentMove;
	/// <summary>The roots of the streamed world, as the scene lists them.</summary>
	public Transform[] streamedWorld = new Transform[0];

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

		player.position -= offset;
		foreach (Transform root in streamedWorld)
		{
			root.position -= offset;
		}
		currentMove -= offset;
	}
}
