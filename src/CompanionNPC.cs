using UnityEngine;

/// <summary>
/// Makes a character the player's companion: AICompanionFollowModule leads it to the follow offset,
/// in the player's local space.
/// </summary>
public class CompanionNPC : MonoBehaviour, ICompanionNPC
{
    [SerializeField]
    private Vector3 m_followOffset;

    public Vector3 FollowOffset
    {
        get { return m_followOffset; }
    }
}
