/*
 * A melee hit volume whose collider stays off until OnEnableCollision. It is switched off again by
 * OnDisableCollision or after the first character it damages. A collider carrying a
 * CharacterHitbox leads to its root Character being checked, damaged, notified and shown a
 * character hit effect. Any other collider only plays the generic effect. Override effects, when
 * set, take the place of this trigger's own effects, which are created in Start and destroyed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.Events;

public class UnarmedAttackTrigger : UnarmedAttackStatus {
    [UnityEngine.SerializeField]
    private string m_id;
    [UnityEngine.SerializeField]
    private GameObject m_characterHitEffectPrefab;
    [UnityEngine.SerializeField]
    private GameObject m_genericHitEffectPrefab;

    [UnityEngine.SerializeField]
    [UnityEngine.Header("Events")]
    private UnityEvent m_onAttackStart;
    [UnityEngine.SerializeField]
    private UnityEvent m_onAttackEnd;

    private Collider m_collider;
    private Character m_attacker;
    private Transform m_impactOffset;
    private CombatVisualEffect m_characterHitEffect;
    private CombatVisualEffect m_genericHitEffect;

    public CombatVisualEffect OverrideCharacterHitEffect { get; set; }
    public CombatVisualEffect OverrideGenericHitEffect { get; set; }

    public override string ID { get { return m_id; } }

    private void Start() {
        m_collider = GetComponent<Collider>();
        // Off from the start, so nothing is hit before OnEnableCollision.
        m_collider.enabled = false;
        // Optional child named impact_offset; when it is absent, hits are placed at this
        // transform.
        m_impactOffset = transform.Find("impact_offset");
        m_characterHitEffect = CombatUtils.InstantiateVisualEffect(m_characterHitEffectPrefab);
        m_genericHitEffect = CombatUtils.InstantiateVisualEffect(m_genericHitEffectPrefab);

        OverrideCharacterHitEffect = null;
        OverrideGenericHitEffect = null;
    }

    private void OnDestroy() {
        OverrideCharacterHitEffect = null;
        OverrideGenericHitEffect = null;

        CombatUtils.DestroyVisualEffect(m_characterHitEffect);
        CombatUtils.DestroyVisualEffect(m_genericHitEffect);
    }

    public override void SetAttacker(Character attacker) {
        m_attacker = attacker;
    }

    public void OnTriggerEnter(Collider other) {
        // Contacts are ignored until the collider is enabled and SetAttacker has supplied an
        // attacker.
        if(m_collider != null && m_collider.enabled) {
            if(m_attacker != null) {
                CharacterHitbox hitbox = other.GetComponent<CharacterHitbox>();
                if(hitbox != null) {
                    HandleCollision(hitbox);
                } else {
                    HandleCollision(other);
                }
            }
        }
    }

    private void HandleCollision(CharacterHitbox hitbox) {
        Character defender = hitbox.Root.GetComponent<Character>();
        if(defender != null) {
            // Skips defenders with no health left, hits on the attacker itself, and pairs that
            // RPGUtils does not allow.
            if(defender.Health > 0 && defender != m_attacker && RPGUtils.IsAllowedToDoDamage(m_attacker, defender)) {
                AttackHitInfo hitInfo = GetAttackHitInfo(defender);
                ApplyDamage(m_attacker, defender, hitInfo);
                // Turning the collider off right after damage limits each enabled swing to one
                // character.
                m_collider.enabled = false;
                hitbox.OnHit(hitInfo);
                // DontRequireReceiver means a defender with no OnHitByAttack method raises no
                // error.
                defender.SendMessage("OnHitByAttack", hitInfo, SendMessageOptions.DontRequireReceiver);
                if(OverrideCharacterHitEffect != null) { OverrideCharacterHitEffect.Play(hitInfo.position, hitInfo.rotation); }
                else if(m_characterHitEffect != null) { m_characterHitEffect.Play(hitInfo.position, hitInfo.rotation); }
            }
        }
    }

    private void HandleCollision(Collider collider) {
        Vector3 position = m_impactOffset != null ? m_impactOffset.position : transform.position;
        Quaternion rotation = m_impactOffset != null ? m_impactOffset.rotation : transform.rotation;
        if(OverrideGenericHitEffect != null) { OverrideGenericHitEffect.Play(position, rotation); }
        else if(m_genericHitEffect != null) { m_genericHitEffect.Play(position, rotation); }
    }

    private void ApplyDamage(Character attacker, Character defender, AttackHitInfo hitInfo) {
        if(defender.Health <= 0) { return; }
        int damage = 0;
        bool isCriticalHit = false;

        RPGUtils.CalculateStandardDamage(defender, attacker, hitInfo, out damage, out isCriticalHit);

        // Popups appear only when the player takes part; the last argument is true when the player
        // is the one hit.
        if(attacker.tag == "Player" || defender.tag == "Player") {
            DamagePopupManager.ShowStandard(defender.transform, damage, isCriticalHit, defender.tag == "Player");
        }

        if(attacker.tag == "Player") {
            //Targetting
            PlayerController player = PlayerController.GetInstance();
            CombatController combatController = player.GetComponent<CombatController>();
            // The player's target switches to the defender unless the player is auto-aiming or
            // this hit emptied the defender's health.
            if(!player.IsAutoAiming && defender.Health > 0) {
                combatController.CurrentTarget = defender;
            }
            if(isCriticalHit) {
                // RequireReceiver makes Unity log an error if nothing on the main camera handles
                // OnCameraShake.
                Camera.main.SendMessage("OnCameraShake", "SwordShake", SendMessageOptions.RequireReceiver);
            }
        }
    }

    private AttackHitInfo GetAttackHitInfo(Character defender) {
        AttackHitInfo hitInfo = new AttackHitInfo();
        // Both rolls fall in 0–99. A stagger needs roll < StaggerChance and resist roll >
        // StaggerResistance: with chance 30 and resistance 50, rolls 12 and 71 stagger, but 12 and
        // 50 do not.
        int staggerRoll = UnityEngine.Random.Range(0, 100);
        int staggerResistRoll = UnityEngine.Random.Range(0, 100);
        hitInfo.attacker = m_attacker;
        hitInfo.position = m_impactOffset != null ? m_impactOffset.position : transform.position;
        hitInfo.rotation = m_impactOffset != null ? m_impactOffset.rotation : transform.rotation;
        hitInfo.canStagger = staggerRoll < m_attacker.Stats.StaggerChance;
        hitInfo.canStagger = hitInfo.canStagger && staggerResistRoll > defender.Stats.StaggerResistance;
        hitInfo.canBeBlocked = true;
        hitInfo.direction = Utility.FindAttackDirection(m_attacker.transform, defender.transform);
        return hitInfo;
    }

    public override void OnEnableCollision() {
        m_collider.enabled = true;
        // Each listed event fires after the collider state has changed.
        m_onAttackStart.Invoke();
    }

    public override void OnDisableCollision() {
        m_collider.enabled = false;
        m_onAttackEnd.Invoke();
    }
}
