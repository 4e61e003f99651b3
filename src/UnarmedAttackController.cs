/*
 * Gives each listed unarmed attack this object's Character as attacker at Start. When a melee
 * attack begins, it enables collision on the one entry whose ID matches, and disables it again
 * when the attack ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnarmedAttackController : MonoBehaviour {
    [UnityEngine.Serialization.FormerlySerializedAs("m_meleeTriggers")]
    [UnityEngine.SerializeField]
    private List<UnarmedAttackStatus> m_unarmedAttackTriggers;
    private UnarmedAttackStatus m_activeTrigger;

    public List<UnarmedAttackStatus> UnarmedAttackTriggers { get { return m_unarmedAttackTriggers; } }

    private void Start() {
        Character character = GetComponent<Character>();
        foreach(UnarmedAttackStatus melee in m_unarmedAttackTriggers) {
            melee.SetAttacker(character);
        }
    }

    public void OnMeleeAttackBegin(string meleeTrigger) {
        // Find returns the first match or null; with no match, nothing is enabled and
        // OnMeleeAttackEnd does nothing.
        m_activeTrigger = m_unarmedAttackTriggers.Find(mt => mt.ID == meleeTrigger);
        if(m_activeTrigger != null) {
            m_activeTrigger.OnEnableCollision();
        }
    }

    public void OnMeleeAttackEnd() {
        if(m_activeTrigger != null) {
            m_activeTrigger.OnDisableCollision();
        }
    }

    /// <summary>
    /// Editor reset leaves an empty list instead of null.
    /// </summary>
    private void Reset() {
        m_unarmedAttackTriggers = new List<UnarmedAttackStatus>();
    }
}
