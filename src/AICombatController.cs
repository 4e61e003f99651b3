/*
 * Tracks an AI character's enemies and combat state on top of CombatController, where the alert
 * flag can hold the character in combat with no enemies registered. Combat starts when the first
 * enemy registers or the alert is raised, and ends only when the enemy list is empty and the
 * character is not alerted; each transition raises its event once.
 */
using System.Collections.Generic;
using UnityEngine;

public class AICombatController : CombatController
{
    private bool m_isAlerted;

    public bool IsAlerted
    {
        get { return m_isAlerted; }
        // Ignoring repeated values keeps start and end events from firing twice; clearing the
        // alert while enemies remain leaves combat running until the last one is unregistered.
        set
        {
            if (value != m_isAlerted)
            {
                m_isAlerted = value;
                if (m_isAlerted && !m_isInCombat)
                {
                    m_isInCombat = true;
                    RaiseCombatStartedEvent();
                }
                else if (!m_isAlerted && m_isInCombat && m_enemies.Count == 0)
                {
                    m_isInCombat = false;
                    RaiseCombatEndedEvent();
                }
            }
        }
    }

    public override bool OnRegisterEnemy(Character enemy)
    {
        // Enemies with no health are refused, so they never become a target.
        if (enemy.Health <= 0)
            return false;

        bool result = false;

        // Add enemy to nearby enemy list
        if (m_enemies.Count == 0)
        {
            // Only the first enemy becomes the current target automatically; later ones are just
            // appended, and an enemy already listed returns false.
            result = true;
            m_enemies.Add(enemy);
            CurrentTarget = enemy;

            if (!m_isInCombat)
            {
                m_isInCombat = true;
                RaiseCombatStartedEvent();
            }
        }
        else if (!m_enemies.Contains(enemy))
        {
            result = true;
            m_enemies.Add(enemy);
        }

        return result;
    }

    /// <summary>
    /// Called by enemy controllers when they evade a target.
    /// </summary>
    public override bool OnUnregisterEnemy(Character enemy)
    {
        // Remove enemy from nearby enemy list
        bool result = false;
        if (m_enemies.Count > 0)
        {
            // Removing an enemy that is not listed returns false and leaves the target and combat
            // state unchanged.
            if (m_enemies.Remove(enemy))
            {
                result = true;
                if (CurrentTarget == enemy)
                {
                    // Automatically choose a different enemy as current target,
                    // this will raise changed event for any listeners
                    CurrentTarget = ChooseRandomEnemy();
                }

                if (m_enemies.Count == 0)
                {
                    if (m_isInCombat && !m_isAlerted)
                    {
                        m_isInCombat = false;
                        RaiseCombatEndedEvent();
                    }
                }
            }
        }

        return result;
    }
}
