using UnityEngine;
using System.Collections;

// Classes derived from this one can be used in-game,
// since they're tied to skill ranks.

// Rank specific data goes here since the data goes
// into the corresponding skill rank
public abstract class SkillInstance : ScriptableObject
{
    // Shared Member Variables
    TaskHandle m_expireTaskHandle;

    #region Properties

    /// <summary>
    /// Rank index captured at the moment of execution, so it stays fixed even if the skill ranks up
    /// while this instance is active.
    /// </summary>
    public int Rank { get; private set; }

    private bool _isActive = false;
    public bool IsActive
    {
        get { return _isActive; }
        set { _isActive = value; }
    }

    // Override this one if the skill can't be aborted
    // during its animation and execution callback
    public abstract bool CanBeAborted { get; }

    #endregion

    public virtual void OnCreate() { }

    // Called during skill execution
    public void OnAwake(Skill skill)
    {
        IsActive = true;
        Rank = skill.CurrentRankIndex;

        OnInit(skill);
    }

    #region Called By Skill Controller

    public virtual void OnAnimationStart() { }

    public virtual void OnAnimationEnd() { }

    public virtual void OnExecute() { }

    /// <summary>
    /// Does nothing while the instance is inactive or when the derived type refuses aborts.
    /// </summary>
    public void Abort()
    {
        if(IsActive && CanBeAborted)
            OnAbort();
    }

    #endregion

    #region Overrides

    protected virtual void OnInit(Skill skill) { }

    protected virtual void OnAbort() { Expire(); }

    protected virtual void OnExpired() { }

    #endregion
    
    /// <summary>
    /// Public entry point for the protected Expire.
    /// </summary>
    public void ExpireSkill()
    {
        Expire();
    }

    /// <summary>
    /// Kills any pending delayed expiry first, so OnExpired fires once and not again later from the
    /// timer.
    /// </summary>
    protected void Expire()
    {
        if(m_expireTaskHandle != null)
        {
            m_expireTaskHandle.Kill();
            m_expireTaskHandle = null;
        }
        IsActive = false;

        OnExpired();
    }

    /// <summary>
    /// Replaces the handle without killing the previous one, so an earlier delayed expiry would
    /// still fire.
    /// </summary>
    protected void Expire(float delay)
    {
        m_expireTaskHandle = TaskManager.StartTask(ExpireWithDelay(delay));
    }

    IEnumerator ExpireWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Reaching this point means the timer finished; the handle is left set and gets killed
        // harmlessly later.
        IsActive = false;

        OnExpired();
    }

    private void OnDestroy()
    {
        if(m_expireTaskHandle != null)
        {
            m_expireTaskHandle.Kill();
            m_expireTaskHandle = null;
        }

        OnCleanup();
    }

    protected virtual void OnCleanup() { }

    public abstract SkillInstance Clone();

    // Copies this object into the destination, complete
    // with any custom instance attributes.
    // Returns true if successful, false otherwise.
    public abstract bool CopyTo(SkillInstance destination);

    /// <summary>
    /// T must be the most derived type, or CopyTo in the derived class fails its type check and
    /// leaves the new object unfilled.
    /// </summary>
    protected T Clone<T>() where T : SkillInstance
    {
        // Create a new instance of this skill instance's most derived type
        T newSkillInstance = ScriptableObject.CreateInstance<T>();

        CopyTo(newSkillInstance);
        
        return newSkillInstance;
    }
}
