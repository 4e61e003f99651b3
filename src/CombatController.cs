/*
 * Tracks the set of enemies being fought and the current target, and raises events when combat
 * starts, when the target changes and when combat ends. Registering the first living enemy starts
 * combat and targets that enemy. Unregistering the target picks a replacement, and removing the
 * last enemy ends combat. Setting CurrentTarget to an unregistered enemy registers it, so the
 * setter and OnRegisterEnemy call into each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CombatController : MonoBehaviour, IEnumerable<Character>
{
    // Events...
    public event Action TargetChanged;
    public event Action CombatStarted;
    public event Action CombatEnded;

    // Fields...
    protected HashSet<Character> m_enemies;
    protected Character m_currentTarget;
    protected bool m_isInCombat;

    // Properties...
    public bool IsInCombat
    {
        get { return m_isInCombat; }
    }

    public int EnemyCount
    {
        get { return m_enemies.Count; }
    }

    public virtual Character CurrentTarget
    {
        get
        {
            return m_currentTarget;
        }
        set
        {
            if (value != m_currentTarget)
            {
                // Null clears the target; a character with Health of zero or less is ignored
                // silently, and no event fires.
                if (value == null || value.Health > 0)
                {
                    m_currentTarget = value;

                    // The field is set before registering. When the set is empty, the nested
                    // assignment in OnRegisterEnemy sees the same value and does nothing, so
                    // CombatStarted fires before TargetChanged.
                    if (m_currentTarget != null && !m_enemies.Contains(m_currentTarget))
                    {
                        OnRegisterEnemy(m_currentTarget);
                    }

                    RaiseTargetChangedEvent();
                }
            }
        }
    }

    // Methods...
    // MonoBehaviour Methods...
    protected virtual void Awake()
    {
        m_enemies = new HashSet<Character>();
        m_currentTarget = null;
        m_isInCombat = false;
    }

    protected virtual void OnDestroy()
    {
        // Remove all delegates...
        TargetChanged = null;
        CombatStarted = null;
        CombatEnded = null;
    }

    // Combat Controller Methods...
    public bool IsRegistered(Character enemy)
    {
        return m_enemies.Contains(enemy);
    }

    public virtual bool OnRegisterEnemy(Character enemy)
    {
        if (enemy.Health <= 0)
        {
            return false;
        }

        bool result = false;
        if (m_enemies.Count == 0)
        {
            result = true;
            // The enemy is added before CurrentTarget is assigned, so the setter's Contains check
            // passes and does not register the enemy a second time.
            m_enemies.Add(enemy);
            m_isInCombat = true;
            CurrentTarget = enemy;
            RaiseCombatStartedEvent();
        }
        else if (!m_enemies.Contains(enemy))
        {
            result = true;
            m_enemies.Add(enemy);
        }

        return result;
    }

    public virtual bool OnUnregisterEnemy(Character enemy)
    {
        bool result = false;
        if (m_enemies.Count > 0 && m_enemies.Remove(enemy))
        {
            result = true;

            if (CurrentTarget == enemy)
            {
                // The removed enemy is already out of the set, so the pick comes from those left,
                // or is null when none remain. TargetChanged therefore fires before CombatEnded.
                CurrentTarget = ChooseRandomEnemy();
            }

            if (m_enemies.Count == 0)
            {
                m_isInCombat = false;
                RaiseCombatEndedEvent();
            }
        }

        return result;
    }

    public void AssignRandomTarget()
    {
        CurrentTarget = ChooseRandomEnemy();
    }

    protected virtual Character ChooseRandomEnemy()
    {
        if (m_enemies.Count > 0)
        {
            // Randomly choose an enemy...
            // NOTE: We don't mind that this may not always reward the first enemy.
            // It makes the combat feel more intense for the player...
            foreach (Character enemy in m_enemies)
            {
                // Each enemy, in enumeration order, gets a 25% chance. With three enemies the
                // second is picked with 0.1875 and the third with 0.140625; the first gets 0.25
                // plus the 0.421875 fallback.
                if (UnityEngine.Random.value < 0.25f)
                {
                    return enemy;
                }
            }

            return m_enemies.First();
        }

        return null;
    }

    // IEnumerable Methods...
    public IEnumerator<Character> GetEnumerator()
    {
        return m_enemies.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    // Event Methods...
    protected void RaiseTargetChangedEvent()
    {
        if (TargetChanged != null)
        {
            TargetChanged();
        }
    }

    protected void RaiseCombatStartedEvent()
    {
        if (CombatStarted != null)
        {
            CombatStarted();
        }
    }


    protected void RaiseCombatEndedEvent()
    {
        if (CombatEnded != null)
        {
            CombatEnded();
        }
    }
}
