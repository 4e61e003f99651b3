using UnityEngine;

/// <summary>
/// A character that follows the player, at an offset in the player's local space.
/// </summary>
public interface ICompanionNPC
{
    Vector3 FollowOffset { get; }
}
