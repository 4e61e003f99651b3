using RAIN.Core;
using RAIN.Serialization;
using UnityEngine;

/// <summary>
/// Combat module of passive animals: whoever hurts them becomes the pursuer ("pursuer" in working
/// memory) they flee from while "shouldFlee" is true.
/// </summary>
[RAINSerializableClass, RAINElement("AIPassiveCombatModule")]
public class AIPassiveCombatModule : CustomAIElement
{
    private Character m_pursuer;
    private bool m_isDead;

    public override void AIInit()
    {
        base.AIInit();
        ClearPursuer();
    }

    public void OnHit(Character attacker)
    {
        if (!m_isDead && attacker != null)
        {
            m_pursuer = attacker;
            AI.WorkingMemory.SetItem<GameObject>("pursuer", attacker.gameObject);
            OnBeginPanicking();
        }
    }

    public void OnBeginPanicking()
    {
        if (!m_isDead)
            AI.WorkingMemory.SetItem<bool>("shouldFlee", true);
    }

    public void ClearPursuer()
    {
        m_pursuer = null;
        AI.WorkingMemory.SetItem<GameObject>("pursuer", null);
        AI.WorkingMemory.SetItem<bool>("shouldFlee", false);
    }

    /// <summary>
    /// A pursuer that has died is no longer fled from.
    /// </summary>
    public void OnValidateOpponents()
    {
        if (m_pursuer == null || m_pursuer.Health <= 0)
            ClearPursuer();
    }

    public void OnDead()
    {
        m_isDead = true;
        // Leaves every fight it is in, as the other combat modules do on death.
        foreach (CombatController combat in Object.FindObjectsOfType<CombatController>())
            combat.OnUnregisterEnemy(AI.Body.GetComponent<Character>());
        ClearPursuer();
        AI.WorkingMemory.SetItem<bool>("isDead", true);
    }
}
