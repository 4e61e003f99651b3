using UnityEngine;

/// <summary>
/// What one hit carries from the attacking weapon to the defender, its hitbox and its reactions.
/// </summary>
public struct AttackHitInfo
{
    public Character attacker;
    public Vector3 position;
    public Quaternion rotation;
    public bool canStagger;
    public bool canBeBlocked;
    public AttackDirection direction;
}
