using UnityEngine;

/// <summary>
/// The hit of a shield model. A shield does no damage of its own: while a skill's damage solver is
/// attached (a bash), each character hitbox its collider meets that its owner may damage takes the
/// solver's damage and shows the hit effect.
/// </summary>
public class ShieldStatus : MonoBehaviour
{
    public delegate void DamageSolver(Character defender, Character attacker, out int damageDone, out bool isCritical);

    public event DamageSolver CustomDamageSolver;

    public CombatVisualEffect OverrideCharacterHitEffect { get; set; }

    public void OnTriggerEnter(Collider other)
    {
        CharacterHitbox hitbox = other.GetComponent<CharacterHitbox>();
        // The shield's owner is the character whose hand holds it.
        Character attacker = GetComponentInParent<Character>();
        if (CustomDamageSolver == null || hitbox == null || attacker == null)
        {
            return;
        }

        Character defender = hitbox.Root.GetComponent<Character>();
        if (defender != null && defender.Health > 0 && RPGUtils.IsAllowedToDoDamage(attacker, defender))
        {
            int damage;
            bool isCritical;
            CustomDamageSolver(defender, attacker, out damage, out isCritical);
            DamagePopupManager.ShowStandard(defender.transform, damage, isCritical);

            if (OverrideCharacterHitEffect != null)
            {
                OverrideCharacterHitEffect.Play(transform.position, transform.rotation);
            }
        }
    }
}
