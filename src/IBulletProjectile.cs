using UnityEngine;

/// <summary>
/// A projectile that is aimed at a point rather than flown along its facing.
/// </summary>
public interface IBulletProjectile
{
    void SetDestination(Vector3 destination);
}
