/*
 * A composite attack that exposes one ID for a list of child attacks. It forwards SetAttacker,
 * OnEnableCollision and OnDisableCollision to every child in list order, so one ID lookup in a
 * controller can start several hit volumes. A child may itself be a group.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnarmedAttackGroup : UnarmedAttackStatus {
    [UnityEngine.SerializeField]
    private string m_id;
    [UnityEngine.Serialization.FormerlySerializedAs("m_meleeTriggers")]
    [UnityEngine.SerializeField]
    private List<UnarmedAttackStatus> m_unarmedAttackTriggers;

    public override string ID { get { return m_id; } }

    public List<UnarmedAttackStatus> UnarmedAttackTriggers { get { return m_unarmedAttackTriggers; } }

    public override void SetAttacker(Character attacker) {
        foreach(UnarmedAttackStatus attack in m_unarmedAttackTriggers) {
            attack.SetAttacker(attacker);
        }
    }

    public override void OnEnableCollision() {
        foreach(UnarmedAttackStatus attack in m_unarmedAttackTriggers) {
            attack.OnEnableCollision();
        }
    }

    public override void OnDisableCollision() {
        foreach(UnarmedAttackStatus attack in m_unarmedAttackTriggers) {
            attack.OnDisableCollision();
        }
    }
}
