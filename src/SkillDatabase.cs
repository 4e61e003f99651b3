/*
 * A scene singleton that exposes the per-class skill lists of a SkillDatabaseAsset through static
 * members and finds skills by class and ID. The first instance to Awake initializes every skill
 * and builds one ID-to-Skill dictionary per class, and later instances remove themselves. When the
 * live instance is destroyed it clears the caches, disposes every skill and releases the
 * singleton. All static members dereference m_instance, so they work only after that Awake and
 * before that OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillDatabase : MonoBehaviour
{
    // Object References
    [SerializeField]
    private SkillDatabaseAsset m_databaseAsset;

    // Caches
    private Dictionary<int, Skill> m_warriorSkillCache;
    private Dictionary<int, Skill> m_rangerSkillCache;
    private Dictionary<int, Skill> m_mageSkillCache;
    
    // Makes this a singleton class
    private static SkillDatabase m_instance = null;

    #region Proeprties

    public static List<Skill> WarriorSkills
    {
        get
        {
            // This returns the asset's own list, not a copy, so changes made by callers alter the
            // database's contents.
            return m_instance.m_databaseAsset.warriorSkills;
        }
    }

    public static List<Skill> RangerSkills
    {
        get
        {
            return m_instance.m_databaseAsset.rangerSkills;
        }
    }

    public static List<Skill> MageSkills
    {
        get
        {
            return m_instance.m_databaseAsset.mageSkills;
        }
    }

    #endregion

    #region Unity Events

    private void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this;
            
            BuildCache();
        }
        else
        {
            // Destroy(this) removes only this duplicate component, not its GameObject.
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        // Destroyed duplicates leave here, so they cannot clear caches or dispose skills that
        // belong to the live instance.
        if (m_instance != this)
            return;

        m_warriorSkillCache.Clear();
        m_rangerSkillCache.Clear();
        m_mageSkillCache.Clear();

        foreach (Skill skill in m_databaseAsset.warriorSkills)
            skill.Dispose();

        foreach (Skill skill in m_databaseAsset.rangerSkills)
            skill.Dispose();

        foreach (Skill skill in m_databaseAsset.mageSkills)
            skill.Dispose();

        m_instance = null;
    }

    #endregion

    private void BuildCache()
    {
        m_warriorSkillCache = new Dictionary<int, Skill>();

        foreach (Skill skill in m_databaseAsset.warriorSkills)
        {
            skill.Initialize();

            // When IDs repeat, the first skill wins the cache slot, but every skill is still
            // initialized and still appears in the list properties.
            if (!m_warriorSkillCache.ContainsKey(skill.ID))
                m_warriorSkillCache.Add(skill.ID, skill);
        }

        m_rangerSkillCache = new Dictionary<int, Skill>();

        foreach (Skill skill in m_databaseAsset.rangerSkills)
        {
            skill.Initialize();

            if (!m_rangerSkillCache.ContainsKey(skill.ID))
                m_rangerSkillCache.Add(skill.ID, skill);
        }

        m_mageSkillCache = new Dictionary<int, Skill>();

        foreach (Skill skill in m_databaseAsset.mageSkills)
        {
            skill.Initialize();

            if (!m_mageSkillCache.ContainsKey(skill.ID))
                m_mageSkillCache.Add(skill.ID, skill);
        }
    }

    /// <summary>
    /// Any class type other than Warrior or Ranger is looked up in the mage cache. An unknown ID
    /// returns null.
    /// </summary>
    public static Skill GetSkill(PlayerClassType classType, int id)
    {
        Skill result = null;

        // Determine which cache we need to access
        if (classType == PlayerClassType.Warrior)
        {
            if (m_instance.m_warriorSkillCache.TryGetValue(id, out result))
                return result;
        }
        else if (classType == PlayerClassType.Ranger)
        {
            if (m_instance.m_rangerSkillCache.TryGetValue(id, out result))
                return result;
        }
        else
        {
            if (m_instance.m_mageSkillCache.TryGetValue(id, out result))
                return result;
        }

        return null;
    }
}
