using RAIN.Core;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a squad of NPCs that can respond to various events together.
/// </summary>
public class SquadController : MonoBehaviour
{
    /// <summary>
    /// With this off, a dead leader leaves the squad leaderless, and assistance and flee requests
    /// then stop relaying.
    /// </summary>
    [SerializeField] private bool m_canAssignNewLeader;
    [SerializeField] private SquadMember m_squadLeader;
    [SerializeField] private SquadMember[] m_squadMembers;

    private List<SquadMember> m_livingSquadMembers;
    private GameObject m_wanderZone;

    private void Awake()
    {
        m_livingSquadMembers = new List<SquadMember>();

        foreach(SquadMember squadMember in m_squadMembers)
        {
            squadMember.SetSquadController(this);
            squadMember.Dead += HandleSquadMemberDead;
            m_livingSquadMembers.Add(squadMember);
        }
    }

    private void Start()
    {
        // This must run before AssignLeader, which copies m_wanderZone into every member's memory.
        InitializeWanderZone();
        AssignLeader(m_squadLeader);
    }

    private void InitializeWanderZone()
    {
        if(m_squadLeader != null)
        {
            AIRig rig = m_squadLeader.GetComponentInChildren<AIRig>();
            // The wander zone is read only from the first leader, and later leaders reuse it. With
            // no first leader, every member gets null.
            m_wanderZone = rig.AI.WorkingMemory.GetItem<GameObject>("wanderAnchor");
        }
    }

    private void OnDestroy()
    {
        foreach (SquadMember squadMember in m_squadMembers)
        {
            if (squadMember != null)
            {
                squadMember.Dead -= HandleSquadMemberDead;
            }
        }

        m_livingSquadMembers.Clear();
    }

    private void HandleSquadMemberDead(SquadMember squadMember)
    {
        // The Contains check makes a repeated Dead event for the same member a no-op.
        if(m_livingSquadMembers.Contains(squadMember))
        {
            m_livingSquadMembers.Remove(squadMember);

            if(squadMember == m_squadLeader)
            {
                // The dead leader has already been removed, so it cannot be chosen again.
                AssignLeader(m_canAssignNewLeader ? ChooseNewSquadLeader() : null);
            }
        }
    }

    /// <summary>
    /// Called when a squad member has requested assistance from other squad members.
    /// </summary>
    /// <param name="squadMember">Source squad member</param>
    /// <param name="opponent">The target the caller is fighting</param>
    public void OnAssistanceRequested(SquadMember squadMember, GameObject opponent)
    {
        // With no leader the request is dropped. The caller never receives its own request.
        if(m_squadLeader != null)
        {
            foreach(SquadMember squadMember2 in m_livingSquadMembers)
            {
                if(squadMember2 != squadMember)
                {
                    squadMember2.OnAssistanceRequested(opponent);
                }
            }
        }
    }

    /// <summary>
    /// Called when a squad member has requested the rest of the squad to flee.
    /// </summary>
    /// <param name="squadMember">Source squad member</param>
    public void OnFlee(SquadMember squadMember)
    {
        // The same rule as assistance applies: a leader is needed and the caller is skipped.
        if (m_squadLeader != null)
        {
            foreach (SquadMember squadMember2 in m_livingSquadMembers)
            {
                if (squadMember2 != squadMember)
                {
                    squadMember2.OnFlee();
                }
            }
        }
    }

    /// <summary>
    /// Select a new squad leader from the current list of living members.
    /// </summary>
    /// <returns>New squad leader</returns>
    private SquadMember ChooseNewSquadLeader()
    {
        if(m_livingSquadMembers.Count > 0)
        {
            // The int overload excludes the upper bound, so any living member can be picked.
            return m_livingSquadMembers[Random.Range(0, m_livingSquadMembers.Count)];
        }

        return null;
    }

    /// <summary>
    /// Assign a new leader of the squad.
    /// </summary>
    /// <param name="squadLeader">Squad leader to assign</param>
    private void AssignLeader(SquadMember squadLeader)
    {
        if(squadLeader != null)
        {
            foreach(SquadMember squadMember in m_livingSquadMembers)
            {
                // Every living member needs an AIRig in its children, or this throws.
                AIRig rig = squadMember.GetComponentInChildren<AIRig>();

                // All members share the wander anchor. Only the leader gets iSquadLeader true and
                // a null squadLeader.
                if(squadMember != squadLeader)
                {
                    rig.AI.WorkingMemory.SetItem("wanderAnchor", m_wanderZone);
                    rig.AI.WorkingMemory.SetItem("squadLeader", squadLeader.gameObject);
                    rig.AI.WorkingMemory.SetItem("iSquadLeader", false);
                }
                else
                {
                    rig.AI.WorkingMemory.SetItem("wanderAnchor", m_wanderZone);
                    rig.AI.WorkingMemory.SetItem<GameObject>("squadLeader", null);
                    rig.AI.WorkingMemory.SetItem("iSquadLeader", true);
                }
            }
        }
        else
        {
            // When leaderless, nobody is flagged and squadLeader is null for everyone.
            foreach(SquadMember squadMember in m_livingSquadMembers)
            {
                AIRig rig = squadMember.GetComponentInChildren<AIRig>();
                rig.AI.WorkingMemory.SetItem("wanderAnchor", m_wanderZone);
                rig.AI.WorkingMemory.SetItem<GameObject>("squadLeader", null);
                rig.AI.WorkingMemory.SetItem("iSquadLeader", false);
            }
        }

        // This is set last, so a null leader also stops relaying in OnAssistanceRequested and
        // OnFlee.
        m_squadLeader = squadLeader;
    }
}
