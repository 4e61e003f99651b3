using TeamUtility.IO;
using UnityEngine;

/// <summary>
/// The player's actions that the touch controls ask for, told to its animator as the game's other
/// humanoids do ("Attack", "Dodge" with its "DodgeAngle", "EnterCombat", "EnterExploration"). An
/// attack held down keeps "IsAttackHeld" set until it is let go. The attack clips open and close
/// the hit of the current class's weapons (OnEnableSwordCollision, OnDisableSwordCollision: 1 the
/// right hand's, 2 the left hand's, 3 both), whose hits count as the player's.
/// </summary>
public partial class PlayerController
{
    public bool IsInCombatStance { get; private set; }

    public void Attack()
    {
        GetComponent<Animator>().SetTrigger("Attack");
    }

    public void StartAttack()
    {
        GetComponent<Animator>().SetBool("IsAttackHeld", true);
    }

    public void EndAttack()
    {
        GetComponent<Animator>().SetBool("IsAttackHeld", false);
    }

    /// <summary>
    /// Dodges toward where the move input leans, in degrees from the player's facing.
    /// </summary>
    public void Dodge()
    {
        Animator animator = GetComponent<Animator>();
        animator.SetFloat("DodgeAngle", Mathf.Atan2(InputManager.GetAxis("Horizontal"), InputManager.GetAxis("Vertical")) * Mathf.Rad2Deg);
        animator.SetTrigger("Dodge");
    }

    /// <summary>
    /// Draws the weapon when it is sheathed, and sheathes it when it is drawn.
    /// </summary>
    public void SheatheWeapon()
    {
        IsInCombatStance = !IsInCombatStance;
        GetComponent<Animator>().SetTrigger(IsInCombatStance ? "EnterCombat" : "EnterExploration");
    }

    private void OnEnableSwordCollision(int sword)
    {
        foreach (SwordStatus status in GetSwords(sword))
        {
            status.SetAttacker(Character);
            status.OnEnableCollision();
        }
    }

    private void OnDisableSwordCollision(int sword)
    {
        foreach (SwordStatus status in GetSwords(sword))
        {
            status.OnDisableCollision();
        }
    }

    private System.Collections.Generic.IEnumerable<SwordStatus> GetSwords(int sword)
    {
        PlayerClass playerClass = CurrentClass;
        for (int hand = 0; hand < playerClass.weaponModels.Count && hand < 2; hand++)
        {
            SwordStatus status = (sword & (1 << hand)) != 0 ? playerClass.weaponModels[hand].GetComponent<SwordStatus>() : null;
            if (status != null)
            {
                yield return status;
            }
        }
    }
}
