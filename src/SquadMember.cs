using RAIN.Core;
using UnityEngine;
using UnityEngine.Events;

public class SquadMember : MonoBehaviour
{
    /// <summary>
    /// SquadController subscribes to this to drop the member and, for the leader, to pick or clear
    /// a successor.
    /// </summary>
    public event UnityAction<SquadMember> Dead;

    private SquadController m_squadController;
    private AIController m_aiController;
    private CreatureControllerAggressive m_creatureController;

    private void Awake()
    {
        // Either component may be absent, and each call below checks for null.
        m_aiController = GetComponent<AIController>();
        m_creatureController = GetComponent<CreatureControllerAggressive>();
        GetComponent<Character>().HealthDepleted += delegate { if (Dead != null) Dead(this); };
    }

    public void SetSquadController(SquadController squadController)
    {
        m_squadController = squadController;
    }

    /// <summary>
    /// Called when the controlling AI need to provide support to a squad member.
    /// </summary>
    /// <param name="opponent">The target the caller is fighting</param>
    public void OnAssistanceRequested(GameObject opponent)
    {
        // When both components are present, both are told.
        if (m_aiController != null)
        {
            m_aiController.OnAssistanceRequested(opponent);
        }

        if (m_creatureController != null)
        {
            m_creatureController.OnAssistanceRequested(opponent);
        }
    }

    /// <summary>
    /// Called to flee immediatly or when in aggressive mode flees when HP is low.
    /// </summary>
    public void OnFlee()
    {
        // Only the aggressive creature controller reacts, so members without one ignore flee.
        if (m_creatureController != null)
        {
            m_creatureController.OnFlee();
        }
    }

    /// <summary>
    /// Request assistance from the squad.
    /// </summary>
    /// <param name="opponent">The target the caller is fighting</param>
    public void RequestAssistance(GameObject opponent)
    {
        // A member outside any squad drops the request.
        if (m_squadController != null)
        {
            m_squadController.OnAssistanceRequested(this, opponent);
        }
    }

    /// <summary>
    /// Request to flee from the squad, only works for aggressive creatures.
    /// </summary>
    public void Flee()
    {
        // The squad skips the caller, so the member asking must start fleeing by itself.
        if (m_squadController != null)
        {
            m_squadController.OnFlee(this);
        }
    }
}
