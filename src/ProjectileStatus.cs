using UnityEngine;

/// <summary>
/// The hit of an arrow. The first character hitbox it meets that its attacker may damage takes the
/// standard damage of the attacker's stats, is told of the hit, and Collided is raised; anything
/// else it meets stops it. Either way the pooled arrow expires, and Destroyed is raised as it does.
/// </summary>
public class ProjectileStatus : MonoBehaviour, IAttackStatus
{
    public delegate void CollisionDelegate(ProjectileStatus sender, Character enemy);

    public event CollisionDelegate Collided;
    public event UnityEngine.Events.UnityAction<ProjectileStatus> Destroyed;

    private Character m_attacker;

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker;
    }

    public void OnTriggerEnter(Collider other)
    {
        if (m_attacker == null)
        {
            return;
        }

        CharacterHitbox hitbox = other.GetComponent<CharacterHitbox>();
        if (hitbox != null)
        {
            Character defender = hitbox.Root.GetComponent<Character>();
            // The attacker's own hitboxes and those of characters it may not hurt are flown through.
            if (defender == null || defender == m_attacker || defender.Health <= 0 || !RPGUtils.IsAllowedToDoDamage(m_attacker, defender))
            {
                return;
            }

            AttackHitInfo hitInfo = new AttackHitInfo();
            hitInfo.attacker = m_attacker;
            hitInfo.position = transform.position;
            hitInfo.rotation = transform.rotation;
            hitInfo.canBeBlocked = true;
            hitInfo.direction = Utility.FindAttackDirection(m_attacker.transform, defender.transform);

            int damage;
            bool isCritical;
            RPGUtils.CalculateStandardDamage(defender, m_attacker, hitInfo, out damage, out isCritical);
            DamagePopupManager.ShowStandard(defender.transform, damage, isCritical);
            hitbox.OnHit(hitInfo);
            defender.SendMessage("OnHitByAttack", hitInfo, SendMessageOptions.DontRequireReceiver);

            if (Collided != null)
            {
                Collided(this, defender);
            }
        }

        GetComponent<PooledProjectile>().Expire();
    }

    /// <summary>
    /// Sent by the pooled projectile when it is done.
    /// </summary>
    public void OnExpired()
    {
        m_attacker = null;
        if (Destroyed != null)
        {
            Destroyed(this);
        }
    }
}
