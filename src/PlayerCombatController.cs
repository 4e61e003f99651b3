using UnityEngine;

/// <summary>
/// The player's combat controller. The character it targets is told so ("OnIsPlayerTarget"), and
/// the one it stops targeting too ("OnIsNotPlayerTarget").
/// </summary>
public class PlayerCombatController : CombatController
{
    public override Character CurrentTarget
    {
        get
        {
            return base.CurrentTarget;
        }
        set
        {
            Character previous = m_currentTarget;
            base.CurrentTarget = value;

            if (m_currentTarget != previous)
            {
                if (previous != null)
                {
                    previous.SendMessage("OnIsNotPlayerTarget", SendMessageOptions.DontRequireReceiver);
                }
                if (m_currentTarget != null)
                {
                    m_currentTarget.SendMessage("OnIsPlayerTarget", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Drops every enemy at once; combat ends if it was going on.
    /// </summary>
    public void ClearEnemies()
    {
        if (m_enemies.Count > 0)
        {
            m_enemies.Clear();
            CurrentTarget = null;
            m_isInCombat = false;
            RaiseCombatEndedEvent();
        }
    }
}
