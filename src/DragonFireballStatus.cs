/*
 * Handles hits for a dragon fireball. When its trigger touches a character hitbox that passes the
 * checks, it computes magical fire damage, notifies the hitbox and defender, plays a hit effect
 * near the defender and raises m_onCollided. Touching anything else only plays a generic effect at
 * the fireball. An attacker must be set first, and OnExpired clears it, which stops all handling
 * until SetAttacker runs again.
 */
using UnityEngine;
using UnityEngine.Events;

public class DragonFireballStatus : MonoBehaviour, IAttackStatus
{
    [SerializeField] private GameObject m_characterHitEffectPrefab = null;
    [SerializeField] private GameObject m_genericHitEffectPrefab = null;
    [Header("Events")]
    [SerializeField] private UnityEvent m_onCollided = null;

    /// <summary>
    /// Created once in Awake and released in OnDestroy, so the same two effect instances serve
    /// every hit.
    /// </summary>
    private CombatVisualEffect m_characterHitEffect;
    private CombatVisualEffect m_genericHitEffect;

    private Character m_attacker;
    private int m_damage;

    private void Awake()
    {
        m_characterHitEffect = CombatUtils.InstantiateVisualEffect(m_characterHitEffectPrefab);
        m_genericHitEffect = CombatUtils.InstantiateVisualEffect(m_genericHitEffectPrefab);

        m_damage = 0;
    }

    private void OnDestroy()
    {
        CombatUtils.DestroyVisualEffect(m_characterHitEffect);
        CombatUtils.DestroyVisualEffect(m_genericHitEffect);
    }

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker;
    }

    public void SetDamage(int damage)
    {
        m_damage = damage;
    }

    public void OnRestored()
    {

    }

    public void OnExpired()
    {
        m_attacker = null;
    }

    /// <summary>
    /// Colliders without a CharacterHitbox take the generic path, even if they belong to a
    /// character.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (m_attacker != null)
        {
            CharacterHitbox hitbox = other.GetComponent<CharacterHitbox>();
            if (hitbox != null)
            {
                HandleCollision(hitbox);
            }

            else
            {
                HandleCollision(other);
            }
        }
    }

    private void HandleCollision(CharacterHitbox hitbox)
    {
        Character defender = hitbox.Root.GetComponent<Character>();
        if (defender != null && defender != m_attacker && RPGUtils.IsAllowedToDoDamage(m_attacker, defender))
        {
            AttackHitInfo hitInfo = GetAttackHitInfo(defender);

            ApplyDamage(m_attacker, defender, hitInfo);
            hitbox.OnHit(hitInfo);
            // DontRequireReceiver lets the message go out without an error when nothing on the
            // defender handles it.
            defender.SendMessage("OnHitByAttack", hitInfo, SendMessageOptions.DontRequireReceiver);

            if (m_characterHitEffect != null)
            {
                // The effect height is the lower of the fireball's height and 1.75 above the
                // defender's origin. With the defender at y 0, a fireball at y 3 gives 1.75, and
                // one at y 1 gives 1.
                Vector3 hitEffectPosition = defender.transform.position;
                hitEffectPosition.y = Mathf.Min(transform.position.y, hitEffectPosition.y + 1.75f);
                m_characterHitEffect.Play(hitEffectPosition, transform.rotation);
            }

            // Raised only for accepted character hits, never on the generic path.
            m_onCollided.Invoke();
        }
    }

    /// <summary>
    /// The collider argument is not read; the generic effect plays at the fireball's own position
    /// and rotation.
    /// </summary>
    private void HandleCollision(Collider collider)
    {
        if (m_genericHitEffect != null)
        {
            m_genericHitEffect.Play(transform.position, transform.rotation);
        }
    }

    private void ApplyDamage(Character attacker, Character defender, AttackHitInfo hitInfo)
    {
        if (defender.Health <= 0)
        {
            // Unable to take any damage
            return;
        }

        // Calculate damage
        int damage = 0;
        bool didCrit = false;
        RPGUtils.CalculateStandardDamage(defender, attacker, hitInfo, AttackType.Magical, 0, ElementalDamage.Fire, m_damage, out damage, out didCrit);

        if (defender.tag == "Player")
        {
            // Show damage popup
            DamagePopupManager.ShowStandard(defender.transform, damage, didCrit);
        }
    }

    private AttackHitInfo GetAttackHitInfo(Character defender)
    {
        AttackHitInfo attackHitInfo = new AttackHitInfo();

        int rawStaggerRoll = Random.Range(0, 100);
        int staggerResistRoll = Random.Range(0, 100);

        attackHitInfo.attacker = m_attacker;
        attackHitInfo.position = transform.position;
        attackHitInfo.rotation = Quaternion.identity;
        // Same stagger rule as the breath trigger: both rolls are 0 to 99, the attack roll must be
        // below StaggerChance, and the resist roll must be above StaggerResistance.
        attackHitInfo.canStagger = rawStaggerRoll < m_attacker.Stats.StaggerChance;
        attackHitInfo.canStagger = attackHitInfo.canStagger && staggerResistRoll > defender.Stats.StaggerResistance;
        attackHitInfo.canBeBlocked = false;
        attackHitInfo.direction = Utility.FindAttackDirection(m_attacker.transform, defender.transform);

        return attackHitInfo;
    }
}
