/*
 * Trigger collider for the breath that stays off until the owning group enables collision. On
 * entering a character hitbox, it checks the defender, builds hit info and computes magical fire
 * damage from the value the group set. It then reports the hit to the hitbox.
 */
using UnityEngine;

public class DragonFireBreathAttackTrigger : UnarmedAttackStatus
{
    [SerializeField] private string m_id = null;

    private Collider m_collider;

    private Character m_attacker;
    private int m_damage;

    public override string ID { get { return m_id; } }

    public int Damage
    {
        get
        {
            return m_damage;
        }

        set
        {
            m_damage = value;
        }
    }

    private void Awake()
    {
        m_collider = GetComponent<Collider>();
        // Starting disabled keeps the breath from registering hits before OnEnableCollision.
        m_collider.enabled = false;

        m_damage = 0;
    }

    public override void SetAttacker(Character attacker)
    {
        m_attacker = attacker;
    }

    public void OnTriggerEnter(Collider other)
    {
        // Requiring both an attacker and an enabled collider means hits only count inside a
        // collision window.
        if (m_collider.enabled && m_attacker != null)
        {
            CharacterHitbox hitbox = other.GetComponent<CharacterHitbox>();
            if (hitbox != null)
            {
                HandleCollision(hitbox);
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
            // Disabling here limits each collision window to one defender.
            m_collider.enabled = false;

            hitbox.OnHit(hitInfo);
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
        // The computed damage is used here only for the popup, which is shown just for defenders
        // tagged Player.
        RPGUtils.CalculateStandardDamage(defender, attacker, hitInfo, AttackType.Magical, 0, ElementalDamage.Fire, m_damage, out damage, out didCrit);

        if (defender.tag == "Player")
        {
            // Show damage popup
            DamagePopupManager.ShowStandard(defender.transform, damage, didCrit, true);
        }
    }

    public override void OnEnableCollision()
    {
        m_collider.enabled = true;
    }

    public override void OnDisableCollision()
    {
        m_collider.enabled = false;
    }

    private AttackHitInfo GetAttackHitInfo(Character defender)
    {
        AttackHitInfo attackHitInfo = new AttackHitInfo();

        // Integer Random.Range excludes the upper bound, so each roll is 0 to 99. Stagger needs
        // the attack roll below StaggerChance and the resist roll above StaggerResistance. With
        // chance 30 and resistance 50, rolls 12 and 70 stagger, while 12 and 50 do not.
        int rawStaggerRoll = Random.Range(0, 100);
        int staggerResistRoll = Random.Range(0, 100);

        attackHitInfo.attacker = m_attacker;
        attackHitInfo.position = transform.position;
        attackHitInfo.rotation = Quaternion.identity;
        attackHitInfo.canStagger = rawStaggerRoll < m_attacker.Stats.StaggerChance;
        attackHitInfo.canStagger = attackHitInfo.canStagger && staggerResistRoll > defender.Stats.StaggerResistance;
        attackHitInfo.canBeBlocked = false;
        attackHitInfo.direction = Utility.FindAttackDirection(m_attacker.transform, defender.transform);

        return attackHitInfo;
    }
}
