using System;
using UnityEngine;
using Beldavik.Saving;

/// <summary>
/// Holds the player's three classes and the one being played, the warrior at the start. The
/// player's stats, health, energy, equipment, skills and buffs are those of the current class.
/// The warrior is always there; the ranger and the mage are locked until they are unlocked (they
/// are bought), and a locked class can't be chosen. A class bought before this player existed is
/// taken from the cloud flags the store writes, and a saved player's unlocks come back with it.
/// </summary>
public class PlayerClassManager : MonoBehaviour
{
    public event Action<PlayerClass> ClassChanged;

    [SerializeField]
    private PlayerClass m_warrior = new PlayerClass();
    [SerializeField]
    private PlayerClass m_ranger = new PlayerClass();
    [SerializeField]
    private PlayerClass m_mage = new PlayerClass();

    private PlayerClassType m_currentClassType = PlayerClassType.Warrior;
    private bool m_isRangerClassUnlocked;
    private bool m_isMageClassUnlocked;

    public PlayerClass CurrentClass
    {
        get { return GetPlayerClass(m_currentClassType); }
    }

    public PlayerClass Warrior
    {
        get { return m_warrior; }
    }

    public PlayerClass Ranger
    {
        get { return m_ranger; }
    }

    public PlayerClass Mage
    {
        get { return m_mage; }
    }

    private void Awake()
    {
        // Each class starts with full health and energy; only the current class's model shows.
        foreach (PlayerClass playerClass in new[] { m_warrior, m_ranger, m_mage })
        {
            playerClass.Health = playerClass.Stats.MaxHealth;
            playerClass.Energy = playerClass.Stats.MaxEnergy;
            if (playerClass.model != null)
            {
                playerClass.model.SetActive(playerClass == CurrentClass);
            }
        }

        foreach (PlayerClassType classType in new[] { PlayerClassType.Ranger, PlayerClassType.Mage })
        {
            if (SaveSystem.CloudStorage != null && SaveSystem.CloudStorage.GetBool(string.Format("Player.{0}", classType)))
            {
                UnlockPlayerClass(classType);
            }
        }
    }

    public PlayerClass GetPlayerClass(PlayerClassType classType)
    {
        switch (classType)
        {
            case PlayerClassType.Warrior: return m_warrior;
            case PlayerClassType.Ranger: return m_ranger;
            case PlayerClassType.Mage: return m_mage;
        }

        return null;
    }

    /// <summary>
    /// Gives every class its empty skill slots.
    /// </summary>
    public void InitializeSkills(int slotCount)
    {
        m_warrior.skills = new Skill[slotCount];
        m_ranger.skills = new Skill[slotCount];
        m_mage.skills = new Skill[slotCount];
    }

    private bool IsPlayerClassUnlocked(PlayerClassType classType)
    {
        return classType == PlayerClassType.Warrior
            || (classType == PlayerClassType.Ranger && m_isRangerClassUnlocked)
            || (classType == PlayerClassType.Mage && m_isMageClassUnlocked);
    }

    /// <summary>
    /// Called once the class is bought.
    /// </summary>
    public void UnlockPlayerClass(PlayerClassType classType)
    {
        if (classType == PlayerClassType.Ranger)
        {
            m_isRangerClassUnlocked = true;
        }
        else if (classType == PlayerClassType.Mage)
        {
            m_isMageClassUnlocked = true;
        }
    }

    public PlayerClassManagerSaveData Save()
    {
        return new PlayerClassManagerSaveData { isRangerClassUnlocked = m_isRangerClassUnlocked, isMageClassUnlocked = m_isMageClassUnlocked };
    }

    /// <summary>
    /// A class unlocked in the save is unlocked again; one locked there stays as it is now.
    /// </summary>
    public void Load(PlayerClassManagerSaveData data)
    {
        if (data.isRangerClassUnlocked)
        {
            UnlockPlayerClass(PlayerClassType.Ranger);
        }
        if (data.isMageClassUnlocked)
        {
            UnlockPlayerClass(PlayerClassType.Mage);
        }
    }

    /// <summary>
    /// Plays another class: its model replaces the current one, its foot IK is set up and
    /// ClassChanged is raised. Refused for a locked class or the one already played.
    /// </summary>
    public bool ChangeClass(PlayerClassType classType)
    {
        if (!IsPlayerClassUnlocked(classType) || classType == m_currentClassType)
        {
            return false;
        }

        PlayerClass previous = CurrentClass;
        m_currentClassType = classType;
        if (previous.model != null)
        {
            previous.model.SetActive(false);
        }
        if (CurrentClass.model != null)
        {
            CurrentClass.model.SetActive(true);
        }

        PlayerIKController ikController = GetComponent<PlayerIKController>();
        if (ikController != null && CurrentClass.model != null)
        {
            ikController.ConfigureFootIK(CurrentClass);
        }

        if (ClassChanged != null)
        {
            ClassChanged(CurrentClass);
        }

        return true;
    }
}
