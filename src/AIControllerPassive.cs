/*
 * Presents a passive AI character: it forwards hits, opponent validation, panic, pursuer clearing
 * and death to the passive combat module on the AI rig, and applies status effects straight to the
 * Animator. The Animator is found among children during Awake, or each time the runtime avatar
 * generator creates or updates the avatar.
 */
using UnityEngine;

public class AIControllerPassive : MonoBehaviour, IStatusEffectHandler
{
    private Animator m_animator;
    private RAIN.Core.AIRig m_aiRig;
    private Character m_character;

    /// <summary>
    /// Looked up on every access rather than cached; it is null when the rig lacks the module, so
    /// each forwarding method checks it.
    /// </summary>
    public AIPassiveCombatModule CombatModule
    {
        get { return m_aiRig.AI.GetCustomElement<AIPassiveCombatModule>(); }
    }

    private void Awake()
    {
        m_aiRig = GetComponentInChildren<RAIN.Core.AIRig>();
        m_character = GetComponent<Character>();
        m_character.HealthDepleted += delegate { OnDead(); };

        RuntimeAvatarGenerator avatarGenerator = GetComponent<RuntimeAvatarGenerator>();
        if (avatarGenerator != null)
        {
            avatarGenerator.CharacterCreated += new UnityEngine.Events.UnityAction(AcquireAnimator);
            avatarGenerator.CharacterUpdated += new UnityEngine.Events.UnityAction(AcquireAnimator);
        }
        else
        {
            AcquireAnimator();
        }
    }

    private void AcquireAnimator()
    {
        m_animator = GetComponentInChildren<Animator>();
    }

    public void OnHitByAttack(AttackHitInfo hitInfo)
    {
        if (CombatModule != null)
            CombatModule.OnHit(hitInfo.attacker);
    }

    /// <summary>
    /// These private handlers have no caller in this class, so they are invoked by name, for
    /// example through Unity's message system.
    /// </summary>
    private void OnValidateOpponents()
    {
        if (CombatModule != null)
            CombatModule.OnValidateOpponents();
    }

    private void OnBeginPanicking()
    {
        if (CombatModule != null)
            CombatModule.OnBeginPanicking();
    }

    private void ClearPursuer()
    {
        if (CombatModule != null)
            CombatModule.ClearPursuer();
    }

    private void OnDead()
    {
        if (CombatModule != null)
            CombatModule.OnDead();
    }

    #region IStatusEffectHandler Implementation

    public bool OnStunBegin(Character attacker)
    {
        // Status effects require the Animator to have been acquired already.
        m_animator.SetBool("IsStunned", true);
        return true;
    }

    public void OnStunEnd()
    {
        m_animator.SetBool("IsStunned", false);
    }

    public bool OnSlowDownBegin(Character attacker, int percentage)
    {
        // A 30 percent slowdown gives speed 0.7; 150 clamps to 0 and freezes the animation; a
        // negative percentage clamps to 100, so speed never exceeds 1.
        m_animator.speed = Mathf.Clamp(100 - percentage, 0, 100) / 100f;
        return true;
    }

    public void OnSlowDownEnd()
    {
        m_animator.speed = 1f;
    }

    public bool OnKnockDownBegin(Character attacker, Vector3 awayFrom)
    {
        // Sets the flag that OnKnockDownEnd clears only while the character still has health.
        m_animator.SetBool("KnockDown", true);
        return true;
    }

    public void OnKnockDownEnd()
    {
        // NOTE: Since a knocked-down character will remain dead or alive indefinitely, we need to ensure
        // character lives before exiting the KnockDown animation
        if (m_character.Health > 0)
            m_animator.SetBool("KnockDown", false);
    }

    #endregion// IStatusEffectHandler Implementation
}
