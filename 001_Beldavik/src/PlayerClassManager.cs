using UnityEngine;

/// <summary>
/// The player's classes: the warrior is always there, the ranger and the mage once unlocked (by a
/// purchase, see BillingService).
/// </summary>
public class PlayerClassManager : MonoBehaviour
{
    private bool m_isRangerClassUnlocked;
    private bool m_isMageClassUnlocked;

    public void UnlockPlayerClass(PlayerClassType playerClass)
    {
        if (playerClass == PlayerClassType.Ranger)
        {
            m_isRangerClassUnlocked = true;
        }
        else if (playerClass == PlayerClassType.Mage)
        {
            m_isMageClassUnlocked = true;
        }
    }
}
