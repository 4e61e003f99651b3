using RAIN.Core;
using RAIN.Serialization;
using UnityEngine;

/// <summary>
/// The dragon's combat module: its opponent ("opponent" in working memory) is the target of its
/// combat controller, which it may switch to another of its enemies at random.
/// </summary>
[RAINSerializableClass, RAINElement("DragonCombatModule")]
public class DragonCombatModule : AICombatModule
{
    public void AssignRandomTarget()
    {
        m_combatController.AssignRandomTarget();
    }

    protected override void HandleTargetChanged()
    {
        base.HandleTargetChanged();

        this.AI.WorkingMemory.SetItem<GameObject>("opponent", m_opponent);
    }
}
