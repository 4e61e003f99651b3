/*
 * Turns a sword collider's trigger contacts into hits. Awake closes the collider and makes the two
 * hit effects. Each OnEnableCollision opens it again, and OnTriggerEnter sends a character hitbox
 * to the hit path and anything else to the generic effect path. The hit path builds the hit info,
 * works out and deals damage, closes the collider, tells the hitbox and the defender, plays an
 * effect and raises CollidedWithCharacter. No contact counts until SetAttacker has been given a
 * character.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The hit of a sword model. Between OnEnableCollision and OnDisableCollision its collider hits the
/// first character hitbox it meets that its attacker may damage: the damage comes from a custom
/// solver while one is attached (a skill's), else from the standard damage rules.
/// </summary>
public class SwordStatus : MonoBehaviour
{
    /// <summary>
    /// The solver sets both outputs, and its damage and critical flag feed the popup, the targeting
    /// and the camera shake just as the standard rules' results do.
    /// </summary>
    public delegate void DamageSolver(Character defender, Character attacker, AttackHitInfo hitInfo, out int damageDone, out bool isCritical);

    public event DamageSolver CustomDamageSolver;
    /// <summary>
    /// Raised with the defender's hitbox root after each character hit, once the damage and the
    /// effect are done.
    /// </summary>
    public event UnityAction<GameObject> CollidedWithCharacter;

    [SerializeField]
    private GameObject m_characterHitEffectPrefab;
    [SerializeField]
    private GameObject m_genericHitEffectPrefab;
    [SerializeField]
    private GameObject m_trail;

    private Collider m_collider;
    private Character m_attacker;
    /// <summary>
    /// The child named impact_offset, when present, gives the pose of the effects and of the hit
    /// info; otherwise the sword's own transform is used.
    /// </summary>
    private Transform m_impactOffset;
    /// <summary>
    /// These instances are made from the prefabs in Awake and destroyed in OnDestroy; an Override
    /// effect is played instead whenever it is not null.
    /// </summary>
    private CombatVisualEffect m_characterHitEffect;
    private CombatVisualEffect m_genericHitEffect;

    public CombatVisualEffect OverrideCharacterHitEffect { get; set; }
    public CombatVisualEffect OverrideGenericHitEffect { get; set; }

    /// <summary>
    /// Shows or hides the blade's trail; a skill's swing shows it.
    /// </summary>
    public bool ShowTrails
    {
        set
        {
            if (m_trail != null)
            {
                m_trail.SetActive(value);
            }
        }
    }

    private void Awake()
    {
        m_collider = GetComponent<Collider>();
        // Off until a swing opens the collision window.
        m_collider.enabled = false;
        m_impactOffset = transform.Find("impact_offset");
        m_characterHitEffect = CombatUtils.InstantiateVisualEffect(m_characterHitEffectPrefab);
        m_genericHitEffect = CombatUtils.InstantiateVisualEffect(m_genericHitEffectPrefab);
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

    /// <summary>
    /// The window stays open through contacts with anything that is not a character, and closes on
    /// the first character hit or on OnDisableCollision.
    /// </summary>
    public void OnEnableCollision()
    {
        m_collider.enabled = true;
    }

    public void OnDisableCollision()
    {
        m_collider.enabled = false;
    }

    public void OnTriggerEnter(Collider other)
    {
        // Contacts while the window is closed, or before an attacker is set, are ignored.
        if (m_collider.enabled && m_attacker != null)
        {
            CharacterHitbox hitbox = other.GetComponent<CharacterHitbox>();
            if (hitbox != null)
            {
                HandleCollision(hitbox);
            }
            else
            {
                // A collider without a CharacterHitbox, such as a wall, only plays the generic
                // effect and leaves the window open.
                HandleCollision(other);
            }
        }
    }

    private void HandleCollision(CharacterHitbox hitbox)
    {
        Character defender = hitbox.Root.GetComponent<Character>();
        // A dead defender, the attacker itself or an ally is passed over without closing the
        // window, so the same swing can still reach another character.
        if (defender != null && defender.Health > 0 && defender != m_attacker && RPGUtils.IsAllowedToDoDamage(m_attacker, defender))
        {
            AttackHitInfo hitInfo = GetAttackHitInfo(defender);
            ApplyDamage(m_attacker, defender, hitInfo);
            // One character per swing: the next one is hit after the next OnEnableCollision.
            m_collider.enabled = false;
            hitbox.OnHit(hitInfo);
            defender.SendMessage("OnHitByAttack", hitInfo, SendMessageOptions.DontRequireReceiver);

            if (OverrideCharacterHitEffect != null) { OverrideCharacterHitEffect.Play(hitInfo.position, hitInfo.rotation); }
            else if (m_characterHitEffect != null) { m_characterHitEffect.Play(hitInfo.position, hitInfo.rotation); }

            if (CollidedWithCharacter != null)
            {
                CollidedWithCharacter(hitbox.Root);
            }
        }
    }

    private void HandleCollision(Collider collider)
    {
        Vector3 position = m_impactOffset != null ? m_impactOffset.position : transform.position;
        Quaternion rotation = m_impactOffset != null ? m_impactOffset.rotation : transform.rotation;
        if (OverrideGenericHitEffect != null) { OverrideGenericHitEffect.Play(position, rotation); }
        else if (m_genericHitEffect != null) { m_genericHitEffect.Play(position, rotation); }
    }

    private void ApplyDamage(Character attacker, Character defender, AttackHitInfo hitInfo)
    {
        int damage;
        bool isCriticalHit;

        // A solver attached by a skill replaces the standard rules entirely. With none,
        // CalculateStandardDamage both works out the damage and deals it.
        if (CustomDamageSolver != null)
        {
            CustomDamageSolver(defender, attacker, hitInfo, out damage, out isCriticalHit);
        }
        else
        {
            RPGUtils.CalculateStandardDamage(defender, attacker, hitInfo, out damage, out isCriticalHit);
        }

        // Popups appear only when the player is involved.
        if (attacker.tag == "Player" || defender.tag == "Player")
        {
            DamagePopupManager.ShowStandard(defender.transform, damage, isCriticalHit, defender.tag == "Player");
        }

        if (attacker.tag == "Player")
        {
            PlayerController player = PlayerController.GetInstance();
            CombatController combatController = player.GetComponent<CombatController>();
            // A killing blow does not become the target, nor does a hit while auto-aiming.
            if (!player.IsAutoAiming && defender.Health > 0)
            {
                combatController.CurrentTarget = defender;
            }
            if (isCriticalHit)
            {
                // Only a critical hit by the player shakes the camera.
                Camera.main.SendMessage("OnCameraShake", "SwordShake", SendMessageOptions.RequireReceiver);
            }
        }
    }

    private AttackHitInfo GetAttackHitInfo(Character defender)
    {
        AttackHitInfo hitInfo = new AttackHitInfo();
        // These are two rolls of 0 to 99. A stagger needs the attack roll under the attacker's
        // StaggerChance and the resist roll over the defender's StaggerResistance. With a chance
        // of 30 and a resistance of 20, rolls of 10 and 50 stagger, while 10 and 20 do not, since
        // 20 is not over 20.
        int staggerRoll = Random.Range(0, 100);
        int staggerResistRoll = Random.Range(0, 100);
        hitInfo.attacker = m_attacker;
        hitInfo.position = m_impactOffset != null ? m_impactOffset.position : transform.position;
        hitInfo.rotation = m_impactOffset != null ? m_impactOffset.rotation : transform.rotation;
        hitInfo.canStagger = staggerRoll < m_attacker.Stats.StaggerChance && staggerResistRoll > defender.Stats.StaggerResistance;
        hitInfo.canBeBlocked = true;
        hitInfo.direction = Utility.FindAttackDirection(m_attacker.transform, defender.transform);
        return hitInfo;
    }
}
