/*
 * Hands out projectiles from a pool built from the serialized template in Awake and disposed in
 * OnDestroy. Spawn takes one, renames and detaches it; Fire then places it, hands the attacker and
 * destination to whichever optional components it carries, and calls OnFired last. SpawnAndFire
 * runs both in that order.
 */
using UnityEngine;

public class CombatProjectile : MonoBehaviour {

    [SerializeField]
    GameObject m_projectileTemplate;

    Pool<PooledProjectile>  m_pool;

    public bool AnyActiveInstances {
        get { return m_pool.AnyActiveObjects; }
    }

    void Awake() {
        m_pool = new Pool<PooledProjectile>(m_projectileTemplate);
    }

    void OnDestroy() {
        m_pool.Dispose();
    }

    public PooledProjectile Spawn() {
        PooledProjectile projectile = m_pool.GetObject();
        // The owner's name and instance ID make projectiles from different owners with the same
        // name distinguishable.
        projectile.name = string.Format("[POOLED_PROJECTILE]_{0}_{1}", this.gameObject.name, this.gameObject.GetInstanceID());
        projectile.transform.parent = null;
        return projectile;
    }

    /// <summary>
    /// Arguments left null keep the projectile's current position or rotation; destination has
    /// effect only through a bullet or controller component.
    /// </summary>
    public void Fire(PooledProjectile projectile, Character attacker, Vector3? position = null, Quaternion? rotation = null, Vector3? destination = null) {
        IAttackStatus attackStatusHandler = projectile.GetComponent<IAttackStatus>();
        IBulletProjectile bullet = projectile.GetComponent<IBulletProjectile>();
        IProjectileController controller = projectile.GetComponent<IProjectileController>();

        projectile.transform.parent = null;
        projectile.transform.localScale = Vector3.one;

        if (position.HasValue) {
            projectile.transform.position = position.Value;
        }
        if (rotation.HasValue) {
            projectile.transform.rotation = rotation.Value;
        }

        // Each component is optional, so a missing one is skipped.
        if (attackStatusHandler != null) {
            attackStatusHandler.SetAttacker(attacker);
        }
        if (bullet != null && destination.HasValue) {
            bullet.SetDestination(destination.Value);
        }
        if (controller != null) {
            controller.SetAttacker(attacker);
            // Only with a controller present does the destination override the rotation set above.
            if (destination.HasValue) {
                projectile.transform.LookAt(destination.Value);
            }
        }
        projectile.OnFired();
    }

    public PooledProjectile SpawnAndFire(Character attacker, Vector3? position = null, Quaternion? rotation = null, Vector3? destination = null) {
        PooledProjectile projectile = Spawn();
        Fire(projectile, attacker, position, rotation, destination);
        return projectile;
    }
}
