using UnityEngine;

/// <summary>
/// A body of water: a trigger whose top is the water's surface. What enters or leaves it is told
/// so ("OnWaterVolumeEnter", "OnWaterVolumeExit", with the volume). Its object carries a UniqueID,
/// by which a save finds it again.
/// </summary>
[RequireComponent(typeof(Collider))]
public class WaterVolume : MonoBehaviour
{
    private Collider m_collider;

    /// <summary>
    /// The height of the water's surface.
    /// </summary>
    public float WaterLevel
    {
        get { return m_collider.bounds.max.y; }
    }

    private void Awake()
    {
        m_collider = GetComponent<Collider>();
    }

    /// <summary>
    /// The point of the surface above or below the position.
    /// </summary>
    public Vector3 GetPosition(Vector3 position)
    {
        position.y = WaterLevel;
        return position;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Bodies, not other triggers, go into the water.
        if (!other.isTrigger)
        {
            other.SendMessage("OnWaterVolumeEnter", this, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.isTrigger)
        {
            other.SendMessage("OnWaterVolumeExit", this, SendMessageOptions.DontRequireReceiver);
        }
    }
}
