using RAIN.Core;
using RAIN.Navigation;
using RAIN.Navigation.Graph;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a harness were enemies can attack our player and
/// surround it in a circle and an offset.
/// </summary>
public class AttackHarness : MonoBehaviour
{
    /// <summary>
    /// When this is set, slot angles are measured from this object's forward, so the slots turn
    /// with it. Otherwise they are measured from world forward.
    /// </summary>
    [SerializeField] private bool m_rotateSlotsWithObject;
    [SerializeField] private AttackHarnessTier m_attackSlots;
    [SerializeField] private AttackHarnessTier m_flankingSlots;
    [SerializeField] private bool m_drawGizmos = true;
    [SerializeField] private bool m_drawGizmoOnlyWhenSelected = true;

    /// <summary>
    /// Every slot starts free, whatever occupancy the tiers held before.
    /// </summary>
    private void Start()
    {
        m_flankingSlots.ClearAll();
        m_attackSlots.ClearAll();
    }

    /// <summary>
    ///Find and occupy a open attack slot.
    /// </summary>
    /// <param name="slot">Index of the obtained slot</param>
    /// <returns>Found an empty slot</returns>
    public bool OccupyAttackSlot(out int slot)
    {
        // This takes the lowest free index, so attackers fill the arc from slot 0 upward.
        for (int i = 0; i < m_attackSlots.NumberOfSlots; ++i)
        {
            if (m_attackSlots.IsSlotEmpty(i))
            {
                m_attackSlots.OccupySlot(i);
                slot = i;
                return true;
            }
        }

        slot = -1;

        return false;
    }

    /// <summary>
    /// Deoccupie an attack tier slot.
    /// </summary>
    /// <param name="slot">Slot index</param>
    public void VacateAttackSlot(int slot)
    {
        // A -1 from a failed search and any out-of-range index are ignored, so the result of an
        // occupy call can be passed back unchecked.
        if (slot >= 0 && slot < AttackHarnessTier.MAX_SLOTS)
        {
            m_attackSlots.VacateSlot(slot);
        }
    }

    /// <summary>
    /// Try and find the closest open flanking slot and occopy it.
    /// </summary>
    /// <param name="ai">AI calling us</param>
    /// <param name="slot">Current flanking slot index or -1</param>
    /// <param name="lineOfSight">Check for line of sight</param>
    /// <param name="layerMask">Line of sight layer mask</param>
    /// <returns>Found an empty flanking slot</returns>
    public bool OccupyClosestFlankingSlot(AI ai, ref int slot, bool lineOfSight = false, int layerMask = 0)
    {
        // The slot passed in is skipped but stays occupied, so the caller must vacate it. The slot
        // is overwritten with the result, or with -1 on failure.
        float closestDistance = float.PositiveInfinity;
        int closestIndex = -1;

        Vector3 enemyPos = ai.Body.transform.position;
        // The position is flattened to the harness height so the dot product below reflects
        // horizontal direction only.
        enemyPos.y = transform.position.y;

        Vector3 enemyDir = enemyPos - transform.position;

        float dot = Vector3.Dot(enemyDir.normalized, transform.forward);

        // A dot of 0.1 is about 84 degrees off forward. Enemies inside that cone score slots by
        // distance to a point Distance ahead of the harness. All others score by distance to a
        // point Distance behind it.
        if(dot >= 0.1f)
            enemyPos = transform.position + transform.forward * m_flankingSlots.Distance;
        else
            enemyPos = transform.position - transform.forward * m_flankingSlots.Distance;

        for(int i = 0; i < m_flankingSlots.NumberOfSlots; ++i)
        {
            if(i == slot || !m_flankingSlots.IsSlotEmpty(i))
            {
                continue;
            }

            Vector3 slotPos = GetSlotPosition(m_flankingSlots, i);

            float dist = Vector3.Distance(slotPos, enemyPos);

            // The nav mesh query runs only for slots that would beat the current best.
            if(dist < closestDistance && IsSlotPositionOnNavMesh(ai, slotPos))
            {
                if(!lineOfSight || (lineOfSight && CheckLineOfSight(slotPos, layerMask)))
                {
                    closestDistance = dist;
                    closestIndex = i;
                }
            }
        }

        slot = closestIndex;

        if(slot >= 0)
        {
            m_flankingSlots.OccupySlot(slot);
        }

        return slot >= 0;
    }

    /// <summary>
    /// Occupy a flanking slot and try to select the next one clockwise, allways tried to move clockwise.
    /// </summary>
    /// <param name="slot">Used slot or -1 if none used</param>
    /// <param name="lineOfSight">Check for line of sight</param>
    /// <param name="layerMask">Line of sight layer mask</param>
    /// <returns>A slot was found</returns>
    public bool OccupyClockwiseFlankingSlot(AI ai, ref int slot, bool lineOfSight = false, int layerMask = 0)
    {
        // This clamps a slot index left over from a larger NumberOfSlots.
        int current = Mathf.Min(slot, m_flankingSlots.NumberOfSlots - 1);
        // The index wraps to the next one, and a negative slot starts at 0. For example, with 8
        // slots, slot 7 gives 0.
        int next = current >= 0 ? (current + 1) % m_flankingSlots.NumberOfSlots : 0;

        // With a slot held, the N-1 steps visit every other slot once, starting clockwise of it.
        // The held slot is not vacated here.
        for(int i = 0; i < m_flankingSlots.NumberOfSlots - (current >= 0 ? 1 : 0); ++i)
        {
            int index = (next + i) % m_flankingSlots.NumberOfSlots;
            Vector3 guardPosition = GetFlankingSlotPosition(index);


            if(m_flankingSlots.IsSlotEmpty(index) && IsSlotPositionOnNavMesh(ai, GetFlankingSlotPosition(index)))
            {
                if (!lineOfSight || (lineOfSight && CheckLineOfSight(guardPosition, layerMask)))
                {
                    m_flankingSlots.OccupySlot(index);
                    slot = index;
                    return true;
                }
            }
        }

        // On failure the slot becomes -1, so keep the old index if it still needs vacating.
        slot = -1;

       return false;
    }

    /// <summary>
    /// Occupy a flanking slot and try to select the next one counter clockwise, allways tried to move counter clockwise.
    /// </summary>
    /// <param name="slot">Used slot or -1 if none used</param>
    /// <param name="lineOfSight">Check for line of sight</param>
    /// <param name="layerMask">Line of sight layer mask</param>
    /// <returns>A slot was found</returns>
    public bool OccupyCounterClockwiseFlankingSlot(AI ai, ref int slot, bool lineOfSight = false, int layerMask = 0)
    {
        int current = Mathf.Min(slot, m_flankingSlots.NumberOfSlots - 1);
        // This moves one step back and wraps. For example, with 8 slots, slot 0 gives 7.
        int next = current >= 0 ? (current + (m_flankingSlots.NumberOfSlots - 1)) % m_flankingSlots.NumberOfSlots : 0;

        for (int i = 0; i < m_flankingSlots.NumberOfSlots - (current >= 0 ? 1 : 0); ++i)
        {
            // This reduces to (next - i) mod N. For example, with 8 slots starting from slot 3,
            // the order is 2, 1, 0, 7, 6, 5, 4.
            int index = (next - i + 1 + (m_flankingSlots.NumberOfSlots - 1)) % m_flankingSlots.NumberOfSlots;
            Vector3 guardPosition = GetFlankingSlotPosition(index);


            if (m_flankingSlots.IsSlotEmpty(index) && IsSlotPositionOnNavMesh(ai, GetFlankingSlotPosition(index)))
            {
                if (!lineOfSight || (lineOfSight && CheckLineOfSight(guardPosition, layerMask)))
                {
                    m_flankingSlots.OccupySlot(index);
                    slot = index;
                    return true;
                }
            }
        }

        // On failure the slot becomes -1, so keep the old index if it still needs vacating.
        slot = -1;

        return false;
    }

    /// <summary>
    /// Vacate an occupied flanking slot.
    /// </summary>
    /// <param name="slot">Index of the slot to vacate</param>
    public void VacateFlankingSlot(int slot)
    {
        if(slot >= 0 && slot < AttackHarnessTier.MAX_SLOTS)
        {
            m_flankingSlots.VacateSlot(slot);
        }
    }

    /// <summary>
    /// Get a flanking slot world position.
    /// </summary>
    /// <param name="slot">Index of the slot</param>
    /// <returns>World position of the slot</returns>
    public Vector3 GetFlankingSlotPosition(int slot)
    {
        return GetSlotPosition(m_flankingSlots, slot);
    }

    /// <summary>
    /// Get a attack slot world position.
    /// </summary>
    /// <param name="slot">Index of the slot</param>
    /// <returns>World position of the slot</returns>
    public Vector3 GetAttackSlotPosition(int slot)
    {
        return GetSlotPosition(m_attackSlots, slot);
    }

    private Vector3 GetSlotPosition(AttackHarnessTier slots, int slot)
    {
        if(slot >= 0 && slot < slots.NumberOfSlots)
        {
            // Radius degrees are spread evenly, starting at (360 - Radius) / 2, so the arc is
            // centred on 180 degrees before Rotation is added. For example, Radius 90 with 4 slots
            // gives 135, 165, 195 and 225. A single slot sits at 0.
            float angle = slots.NumberOfSlots > 1 ? (360f - slots.Radius) / 2f + slot * (slots.Radius / (slots.NumberOfSlots - 1)) : 0f;
            angle += slots.Rotation;

            Quaternion quaternion = Quaternion.AngleAxis(angle, Vector3.up);

            if (m_rotateSlotsWithObject)
            {
                return transform.position + quaternion * (transform.forward * slots.Distance);
            }
            else
            {
                return transform.position + quaternion * (Vector3.forward * slots.Distance);
            }
        }

        // An out-of-range index falls back to the point Distance straight ahead.
        return transform.position + transform.forward * slots.Distance;
    }

    private bool IsSlotPositionOnNavMesh(AI ai, Vector3 position)
    {
        // The point counts as on the nav mesh when any graph with the navigator's tags covers it
        // within the motor's max height offset. The navigator must be a BasicNavigator, or the
        // cast throws.
        List<RAINNavigationGraph> graphList = NavigationManager.Instance.GraphForPoint(position, ai.Motor.MaxHeightOffset, NavigationManager.GraphType.ANY, ((BasicNavigator)ai.Navigator).GraphTags);

        return graphList.Count > 0;
    }

    /// <summary>
    /// Check for line of sight.
    /// </summary>
    /// <param name="position">opponent position</param>
    /// <param name="layerMask">Layer mask</param>
    /// <returns>Line of sight is clear in the supplised position</returns>
    public bool CheckLineOfSight(Vector3 position, int layerMask)
    {
        Vector3 dir = transform.position - position;

        // The ray starts one unit above the slot and points toward the harness. Any hit on
        // layerMask within that distance counts as blocked.
        return !Physics.Raycast(position + Vector3.up, dir.normalized, dir.magnitude, layerMask);
    }
}
