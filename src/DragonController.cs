using UnityEngine;

/// <summary>
/// Controller of the dragon: its breath and its fireballs get their damage from it, the fireball
/// clip's event throws a fireball at its opponent, and hits and death go to its animation module.
/// </summary>
public class DragonController : MonoBehaviour
{
    [SerializeField] private int m_fireBreathDamage;
    [SerializeField] private int m_fireballDamage;

    private RAIN.Core.AIRig m_aiRig;
    private Character m_character;
    private CombatProjectile m_fireball;

    private DragonAnimationModule AnimationModule
    {
        get { return m_aiRig.AI.GetCustomElement<DragonAnimationModule>(); }
    }

    private void Awake()
    {
        m_aiRig = GetComponentInChildren<RAIN.Core.AIRig>();
        m_character = GetComponent<Character>();
        m_fireball = GetComponentInChildren<CombatProjectile>();
        m_character.HealthDepleted += delegate { OnDead(); };
    }

    private void Start()
    {
        // After the breath's triggers have woken, since they start with no damage.
        GetComponentInChildren<DragonFireBreath>().SetDamage(m_fireBreathDamage);
    }

    public void OnFireProjectile()
    {
        GameObject opponent = m_aiRig.AI.WorkingMemory.GetItem<GameObject>("opponent");
        PooledProjectile fireball = m_fireball.Spawn();
        fireball.GetComponent<DragonFireballStatus>().SetDamage(m_fireballDamage);
        m_fireball.Fire(fireball, m_character, m_fireball.transform.position, m_fireball.transform.rotation,
            opponent != null ? opponent.transform.position : (Vector3?)null);
    }

    public void OnHitByAttack(AttackHitInfo hitInfo)
    {
        if (AnimationModule != null)
            AnimationModule.OnHit(hitInfo);
    }

    private void OnDead()
    {
        if (AnimationModule != null)
            AnimationModule.OnDead();
    }
}
