/*
 * Manages the player's per-class skill slots, rank unlocking and skill save data on top of the
 * static SkillDatabase. Awake passes the slot count to the class manager, Start equips every
 * StartUnlocked skill into the first free slots, and Update ticks only the current class's skills
 * once the player is initialized. Slot edits raise SlotChanged with the class, the skill ID (or
 * EMPTY_ID) and the slot index. Save and Load match ranks and cooldowns to skills by their
 * position in the database lists.
 */
using UnityEngine;
using Beldavik.Saving;

public class SkillManager : MonoBehaviour
{
    #region Delegates

    public delegate void SlotChangedDelegate(PlayerClassType classType, int id, int slot);

    #endregion

    #region Fields

    /// <summary>
    /// EMPTY_ID is the ID that SlotChanged reports for a slot that has been emptied.
    /// </summary>
    public const int EMPTY_ID = -1;
    /// <summary>
    /// This bounds the slot argument in EquipSkill and UnequipSkill, while the scans below iterate
    /// pClass.skills.Length.
    /// </summary>
    public const int NUMBER_OF_SKILL_SLOTS = 4;

    public event SlotChangedDelegate SlotChanged;

    PlayerController m_playerController;
    PlayerClassManager m_classManager;
    PlayerCharacter m_playerCharacter;
    Inventory m_inventory;

    #endregion

    #region Unity Methods

    private void Awake()
    {
        m_playerController = GetComponent<PlayerController>();
        m_inventory = GetComponent<Inventory>();
        m_playerCharacter = GetComponent<PlayerCharacter>();
        m_classManager = GetComponent<PlayerClassManager>();
        
        // Slots are set up in Awake so they already exist when Start equips skills.
        m_classManager.InitializeSkills(NUMBER_OF_SKILL_SLOTS);
    }

    void Start()
    {
        // Start runs after every Awake in the loaded scene, so SkillDatabase must already be live.
        // A StartUnlocked skill that finds no free slot is skipped, because the -1 result is
        // ignored.
        for (int i = 0; i < SkillDatabase.WarriorSkills.Count; ++i)
        {
            if (SkillDatabase.WarriorSkills[i].StartUnlocked)
                EquipSkill(PlayerClassType.Warrior, SkillDatabase.WarriorSkills[i].ID);
        }
        
        for (int i = 0; i < SkillDatabase.RangerSkills.Count; ++i)
        {
            if (SkillDatabase.RangerSkills[i].StartUnlocked)
                EquipSkill(PlayerClassType.Ranger, SkillDatabase.RangerSkills[i].ID);
        }

        for (int i = 0; i < SkillDatabase.MageSkills.Count; ++i)
        {
            if (SkillDatabase.MageSkills[i].StartUnlocked)
                EquipSkill(PlayerClassType.Mage, SkillDatabase.MageSkills[i].ID);
        }
    }

    void Update()
    {
        // Nothing ticks until the player is fully initialized and a class is chosen. Skills of
        // classes that are not current get no Update call at all.
        if (!m_playerController.IsFullyInitialized || m_classManager.CurrentClass == null)
            return;

        switch(m_classManager.CurrentClass.Type)
        {
            case PlayerClassType.Warrior:
                for(int i = 0; i < SkillDatabase.WarriorSkills.Count; ++i)
                {
                    SkillDatabase.WarriorSkills[i].Update();
                }
                break;

            case PlayerClassType.Ranger:
                for (int i = 0; i < SkillDatabase.RangerSkills.Count; ++i)
                {
                    SkillDatabase.RangerSkills[i].Update();
                }
                break;

            case PlayerClassType.Mage:
                for (int i = 0; i < SkillDatabase.MageSkills.Count; ++i)
                {
                    SkillDatabase.MageSkills[i].Update();
                }
                break;
        }
    }

    #endregion

    public int EquipSkill(PlayerClassType classType, int id)
    {
        PlayerClass pClass = m_classManager.GetPlayerClass(classType);
        // This is the first null slot. For example, slots [A, null, B, null] give 1.
        int unusedSlot = -1;

        // Find the first unused skill slot
        for (int i = 0; i < pClass.skills.Length; ++i)
        {
            if (pClass.skills[i] == null)
            {
                unusedSlot = i;
                break;
            }
        }

        // The result is -1 when every slot is full or the slot-specific overload refuses the
        // skill.
        if (unusedSlot >= 0 && EquipSkill(classType, id, unusedSlot))
            return unusedSlot;

        return -1;
    }

    public bool EquipSkill(PlayerClassType classType, int id, int slot)
    {
        PlayerClass pClass = m_classManager.GetPlayerClass(classType);
        Skill skill = SkillDatabase.GetSkill(classType, id);

        // An occupied slot is simply overwritten, and a single SlotChanged event reports the new
        // skill.
        if (skill != null && skill.CanBeEquipped && slot >= 0 && slot < NUMBER_OF_SKILL_SLOTS)
        {
            pClass.skills[slot] = skill;

            RaiseSlotChangedEvent(classType, skill.ID, slot);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Removing a skill shifts the later ones down and raises an event for every slot from the
    /// removed one to the end. For example, [A, B, C, D] with slot 1 removed becomes [A, C, D,
    /// null], with events for slot 1 (C), slot 2 (D) and slot 3 (EMPTY_ID).
    /// </summary>
    public void UnequipSkill(PlayerClassType classType, int slot)
    {
        PlayerClass pClass = m_classManager.GetPlayerClass(classType);

        // Make sure the slot is valid and holds a skill
        if (slot >= 0 && slot < NUMBER_OF_SKILL_SLOTS && pClass.skills[slot] != null)
        {
            // Move the skills forward in the array to fill in the gap
            for (int i = slot; i < pClass.skills.Length; ++i)
            {
                // Check which slot to update and update it
                if (i + 1 < pClass.skills.Length)
                {
                    pClass.skills[i] = pClass.skills[i + 1];
                }
                else
                {
                    // If the end of the list has been reached, set
                    // the final slot to null.
                    pClass.skills[i] = null;
                }

                // After the shift, slot i holds the skill from slot i+1, and the last slot reports
                // EMPTY_ID.
                RaiseSlotChangedEvent(classType, pClass.skills[i] != null ? pClass.skills[i].ID : EMPTY_ID, i);
            }
        }
    }
    
    /// <summary>
    /// NextRankPrice is read and the gold removed before UnlockNextRank runs, so the charge is the
    /// price shown before the rank changes.
    /// </summary>
    public bool UnlockNextRank(PlayerClassType classType, int id)
    {
        Skill toBeUnlocked = SkillDatabase.GetSkill(classType, id);
        if (CanUnlockNextRank(toBeUnlocked))
        {
            m_inventory.RemoveGold(toBeUnlocked.NextRankPrice);
            toBeUnlocked.UnlockNextRank(m_playerCharacter);

            return true;
        }

        return false;
    }

    /// <summary>
    /// An unknown ID gives null here and so returns false, and both the skill's own rule and the
    /// gold check must pass.
    /// </summary>
    private bool CanUnlockNextRank(Skill skill)
    {
        return (skill != null 
            && skill.CanUnlockNextRank(m_playerCharacter)
            && m_inventory.Gold >= skill.NextRankPrice);
    }

    public bool CanUnlockNextRank(PlayerClassType classType, int skillID)
    {
        Skill toBeUnlocked = SkillDatabase.GetSkill(classType, skillID);
        return CanUnlockNextRank(toBeUnlocked);
    }

    public bool IsSkillEquipped(PlayerClassType classType, int id)
    {
        PlayerClass pClass = m_classManager.GetPlayerClass(classType);

        for (int i = 0; i < pClass.skills.Length; ++i)
        {
            if (pClass.skills[i] != null && pClass.skills[i].ID == id)
                return true;
        }

        return false;
    }

    /// <summary>
    /// This is a linear scan of the class's slots that returns the first match, or -1 when the
    /// skill is not equipped.
    /// </summary>
    public int FindEquipSlotBySkill(PlayerClassType classType, int id)
    {
        PlayerClass pClass = m_classManager.GetPlayerClass(classType);

        for (int i = 0; i < pClass.skills.Length; ++i)
        {
            if (pClass.skills[i] != null && pClass.skills[i].ID == id)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Entry i in each array belongs to the skill at index i of that class's database list. Save
    /// and Load therefore rely on the list order staying the same.
    /// </summary>
    public SkillSaveData Save()
    {
        // Create a save data object to be populated with this manager's data
        SkillSaveData saveData = new SkillSaveData();

        var warriorSkills = SkillDatabase.WarriorSkills;
        var rangerSkills = SkillDatabase.RangerSkills;
        var mageSkills = SkillDatabase.MageSkills;
        
        // Create arrays for each class and the number of skills they have
        saveData.warriorSkillRanks = new int[SkillDatabase.WarriorSkills.Count];
        saveData.rangerSkillRanks = new int[SkillDatabase.RangerSkills.Count];
        saveData.mageSkillRanks = new int[SkillDatabase.MageSkills.Count];

        // Create arrays for the cooldowns of each skill
        saveData.warriorSkillCooldowns = new float[SkillDatabase.WarriorSkills.Count];
        saveData.rangerSkillCooldowns = new float[SkillDatabase.RangerSkills.Count];
        saveData.mageSkillCooldowns = new float[SkillDatabase.MageSkills.Count];
        
        // Save the rank and cooldown of each skill
        for(int i = 0; i < saveData.warriorSkillRanks.Length; ++i)
        {
            saveData.warriorSkillRanks[i] = warriorSkills[i].CurrentRankIndex;
            saveData.warriorSkillCooldowns[i] = warriorSkills[i].Cooldown;
        }
        
        for(int i = 0; i < saveData.rangerSkillRanks.Length; ++i)
        {
            saveData.rangerSkillRanks[i] = rangerSkills[i].CurrentRankIndex;
            saveData.rangerSkillCooldowns[i] = rangerSkills[i].Cooldown;
        }
        
        for(int i = 0; i < saveData.mageSkillRanks.Length; ++i)
        {
            saveData.mageSkillRanks[i] = mageSkills[i].CurrentRankIndex;
            saveData.mageSkillCooldowns[i] = mageSkills[i].Cooldown;
        }
        
        return saveData;
    }

    public void Load(SkillSaveData saveData)
    {
        var warriorSkills = SkillDatabase.WarriorSkills;
        var rangerSkills = SkillDatabase.RangerSkills;
        var mageSkills = SkillDatabase.MageSkills;

        // Using the smaller count means that if the saved array and the current list differ in
        // length, the extra skills keep their state and the extra saved entries are ignored. Each
        // cooldown array must be at least as long as its rank array.
        for(int i = 0; i < Mathf.Min(warriorSkills.Count, saveData.warriorSkillRanks.Length); ++i)
        {
            warriorSkills[i].Initialize(saveData.warriorSkillRanks[i], saveData.warriorSkillCooldowns[i]);
        }
        
        for(int i = 0; i < Mathf.Min(rangerSkills.Count, saveData.rangerSkillRanks.Length); ++i)
        {
            rangerSkills[i].Initialize(saveData.rangerSkillRanks[i], saveData.rangerSkillCooldowns[i]);
        }
        
        for(int i = 0; i < Mathf.Min(mageSkills.Count, saveData.mageSkillRanks.Length); ++i)
        {
            mageSkills[i].Initialize(saveData.mageSkillRanks[i], saveData.mageSkillCooldowns[i]);
        }
    }

    private void RaiseSlotChangedEvent(PlayerClassType classType, int id, int slot)
    {
        // With no subscribers, the event field is null and nothing is raised.
        if(SlotChanged != null)
            SlotChanged.Invoke(classType, id, slot);
    }
}
