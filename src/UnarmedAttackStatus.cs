/*
 * Abstract base for unarmed attacks: subclasses supply an ID, attacker and collision hooks.
 */
using UnityEngine;

public abstract class UnarmedAttackStatus : MonoBehaviour, IAttackStatus
{
    public abstract string ID { get; }

    public abstract void SetAttacker(Character attacker);

    public abstract void OnEnableCollision();

    public abstract void OnDisableCollision();
}
