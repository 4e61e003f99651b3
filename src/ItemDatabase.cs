using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton that indexes the asset's item definitions by ID. The static members assume an
/// instance has already run Awake.
/// </summary>
public class ItemDatabase : MonoBehaviour
{
    // Object References
    [SerializeField]
    private ItemDatabaseAsset m_databaseAsset;

    // Caches
    private Dictionary<int, UsableItem> m_usableItemCache;
    private Dictionary<int, EquipableItem> m_equipableItemCache;

    // Makes this a singleton class
    private static ItemDatabase m_instance = null;

    public static int FistsItemID { get { return m_instance.m_databaseAsset.fistsItemID; } }

    public static EquipableItem FistsItem { get { return GetEquipable(FistsItemID); } }

    public static UsableItem HealthPotionItem { get { return GetUsable(m_instance.m_databaseAsset.healthPotionItemID); } }

    public static UsableItem EnergyPotionItem { get { return GetUsable(m_instance.m_databaseAsset.energyPotionItemID); } }

    private void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this;
            BuildCache();
        }
        else
        {
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        if (m_instance == this)
            m_instance = null;
    }

    private void BuildCache()
    {
        // On a duplicate ID the first item in the list wins.
        m_usableItemCache = new Dictionary<int, UsableItem>();
        foreach (UsableItem item in m_databaseAsset.usableItems)
        {
            if (!m_usableItemCache.ContainsKey(item.id))
                m_usableItemCache.Add(item.id, item);
        }

        m_equipableItemCache = new Dictionary<int, EquipableItem>();
        foreach (EquipableItem item in m_databaseAsset.equipableItems)
        {
            if (!m_equipableItemCache.ContainsKey(item.id))
                m_equipableItemCache.Add(item.id, item);
        }
    }

    /// <summary>
    /// Returns null for an unknown ID.
    /// </summary>
    public static UsableItem GetUsable(int id)
    {
        UsableItem result;
        return m_instance.m_usableItemCache.TryGetValue(id, out result) ? result : null;
    }

    /// <summary>
    /// Returns null for an unknown ID.
    /// </summary>
    public static EquipableItem GetEquipable(int id)
    {
        EquipableItem result;
        return m_instance.m_equipableItemCache.TryGetValue(id, out result) ? result : null;
    }
}
