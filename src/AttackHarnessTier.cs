using System;
using UnityEngine;

/// <summary>
/// Represents a tier of the attack harness.
/// </summary>
[Serializable]
public class AttackHarnessTier
{
    /// <summary>
    /// Occupancy is one bit per slot in a 32-bit int, so no tier can hold more than 32 slots.
    /// </summary>
    public const int MAX_SLOTS = 32;
    /// <summary>
    /// -1 has all 32 bits set.
    /// </summary>
    private const int FULL = -1;

    [SerializeField, Range(0, 360)] private float m_radius;
    /// <summary>
    /// The upper limit keeps every slot index inside the occupancy bits.
    /// </summary>
    [SerializeField, Range(0, MAX_SLOTS - 1)] private int m_numberOfSlots;
    [SerializeField, MinValue(0)] private float m_distance;
    [SerializeField] private float m_rotation;

    /// <summary>
    /// Bit i set means slot i is taken. For example, slots 0 and 2 taken gives 5.
    /// </summary>
    private int m_value;

    /// <summary>
    /// Arc radius in which the enemies arrange.
    /// </summary>
    public float Radius => m_radius;

    /// <summary>
    /// Distance from the NPCs from the player.
    /// </summary>
    public float Distance => m_distance;

    /// <summary>
    /// Amount of NPCs that can stay at this tier.
    /// </summary>
    public int NumberOfSlots => m_numberOfSlots;

    /// <summary>
    /// Rotation of all slots in degrees.
    /// </summary>
    public float Rotation => m_rotation;

    /// <summary>
    /// Occupy a slot on the tier.
    /// </summary>
    /// <param name="index">Index of the slot</param>
    public void OccupySlot(int index)
    {
        if (index < 0 || index >= MAX_SLOTS)
        {
            throw new IndexOutOfRangeException("Attack slot index is out of range");
        }

        // Occupying a slot that is already taken leaves the value unchanged. For example, index 3
        // sets the bit worth 8.
        m_value |= (1 << (index & 0x1F));
    }

    /// <summary>
    /// Vacate a occupied slot on the tier.
    /// </summary>
    /// <param name="index">Index of the slot</param>
    public void VacateSlot(int index)
    {
        if (index < 0 || index >= MAX_SLOTS)
        {
            throw new IndexOutOfRangeException("Attack slot index is out of range");
        }

        // Vacating a free slot has no effect.
        m_value &= ~(1 << (index & 0x1F));
    }

    /// <summary>
    /// Check if a slot on the tier is empty.
    /// </summary>
    /// <param name="index">Index of the slot</param>
    public bool IsSlotEmpty(int index)
    {
        if (index < 0 || index >= MAX_SLOTS)
        {
            throw new IndexOutOfRangeException("Attack slot index is out of range");
        }

        return (m_value & (1 << index)) == 0;
    }

    /// <summary>
    /// Check if all slots are occupied on this tier.
    /// </summary>
    public bool IsFull()
    {
        int mask = m_numberOfSlots >= MAX_SLOTS ? FULL : (1 << m_numberOfSlots) - 1;
        return (m_value & mask) == mask;
    }

    /// <summary>
    /// Clear all occupied slots.
    /// </summary>
    public void ClearAll()
    {
        m_value = 0;
    }
}
