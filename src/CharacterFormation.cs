using UnityEngine;

/// <summary>
/// Represents a formation enemies can use for maintainning formation.
/// </summary>
[CreateAssetMenu(menuName = "PelroRa/Character Formation", fileName = "New Formation")]
public class CharacterFormation : ScriptableObject
{
    [SerializeField] private Vector3[] m_positions;

    /// <summary>
    /// Size of the formation.
    /// </summary>
    public int Size => m_positions.Length;

    /// <summary>
    /// Get a position from the formation at supplied index.
    /// </summary>
    /// <param name="index">Formation index</param>
    /// <returns>A position vector</returns>
    public Vector3 GetPosition(int index)
    {
        // An out-of-range index returns Vector3.zero, which looks the same as a stored zero
        // offset.
        if(index >= 0 && index < m_positions.Length)
        {
            return m_positions[index];
        }

        return Vector3.zero;
    }
}
