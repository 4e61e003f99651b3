/*
 * Turns a creature's hits, status effects and death into calls on its animation module and values
 * in its AI's working memory. A hit also makes the attacker the creature's opponent if it has
 * none, through the same call a squad uses to request assistance. Fleeing and death are only
 * flagged in working memory. Slowdowns act on the Animator directly.
 */
using UnityEngine;

/// <summary>
/// Controller of aggressive creatures: hits, statuses and death go to the creature's animation
/// module, and its squad's calls to its AI (the attacker or the squad's foe becomes its opponent).
/// </summary>
public class CreatureControllerAggressive : MonoBehaviour, IStatusEffectHandler
{
    private RAIN.Core.AIRig m_aiRig;
    private Animator m_animator;

    /// <summary>
    /// Looked up from the AI on every use rather than cached, and it can be null, so every caller
    /// checks it first.
    /// </summary>
    private CreatureAggressiveAnimationModule AnimationModule
    {
        get { return m_aiRig.AI.GetCustomElement<CreatureAggressiveAnimationModule>(); }
    }

    private void Awake()
    {
        m_aiRig = GetComponentInChildren<RAIN.Core.AIRig>();
        m_animator = GetComponentInChildren<Animator>();
        GetComponent<Character>().HealthDepleted += delegate { OnDead(); };
    }

    public void OnHitByAttack(AttackHitInfo hitInfo)
    {
        if (AnimationModule != null)
            AnimationModule.OnHit(hitInfo);

        // Only the first attacker becomes the opponent while none is set, so later hits keep the
        // current one.
        if (hitInfo.attacker != null && m_aiRig.AI.WorkingMemory.GetItem<GameObject>("opponent") == null)
            OnAssistanceRequested(hitInfo.attacker.gameObject);
    }

    public void OnAssistanceRequested(GameObject opponent)
    {
        m_aiRig.AI.WorkingMemory.SetItem<GameObject>("opponent", opponent);
    }

    public void OnFlee()
    {
        m_aiRig.AI.WorkingMemory.SetItem<bool>("shouldFlee", true);
    }

    private void OnDead()
    {
        if (AnimationModule != null)
            AnimationModule.OnDead();

        m_aiRig.AI.WorkingMemory.SetItem<bool>("isDead", true);
    }

    /// <summary>
    /// Each Begin here returns true, so every stun, slowdown and knockdown is accepted.
    /// </summary>
    public bool OnStunBegin(Character attacker)
    {
        if (AnimationModule != null)
            AnimationModule.OnStunBegin();
        return true;
    }

    public void OnStunEnd()
    {
        if (AnimationModule != null)
            AnimationModule.OnStunEnd();
    }

    public bool OnSlowDownBegin(Character attacker, int percentage)
    {
        // A 30 percent slowdown gives speed 0.7; 150 clamps to 0 and freezes the Animator; -20
        // clamps to 100, giving speed 1, so it never speeds up.
        m_animator.speed = Mathf.Clamp(100 - percentage, 0, 100) / 100f;
        return true;
    }

    public void OnSlowDownEnd()
    {
        // Resets to normal speed rather than to any earlier speed.
        m_animator.speed = 1f;
    }

    public bool OnKnockDownBegin(Character attacker, Vector3 awayFrom)
    {
        if (AnimationModule != null)
            AnimationModule.OnKnockDownBegin();
        return true;
    }

    public void OnKnockDownEnd()
    {
        if (AnimationModule != null)
            AnimationModule.OnKnockDownEnd();
    }
}
