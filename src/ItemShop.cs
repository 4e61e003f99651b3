using Beldavik.Saving;
using Beldavik.UI;
using UnityEngine;

/// <summary>
/// A merchant's stock of items for gold, shown by UIItemShopScreen: the player buys at the items'
/// gold price times BuyValue and sells at their gold price times SellValue. What the player sells
/// goes into the stock, which is saved with the scene. Open shows the screen, as a chest shows its
/// container's.
/// </summary>
public class ItemShop : ItemContainer
{
    [SerializeField]
    private float m_buyValue = 1f;
    [SerializeField]
    private float m_sellValue = 0.5f;
    [SerializeField]
    private GameObject m_screenPrefab;

    public float BuyValue
    {
        get { return m_buyValue; }
    }

    public float SellValue
    {
        get { return m_sellValue; }
    }

    public void Open()
    {
        GameObject uiObject = Instantiate(m_screenPrefab);
        uiObject.GetComponentInChildren<UIItemShopScreen>().SetItemShop(this);
    }

    /// <summary>
    /// Takes one of the item; false when the stock has no room for it.
    /// </summary>
    public bool AddUsableItem(UsableItem item)
    {
        return AddUsableItem(item.id, 1) == 0;
    }

    public bool AddEquipableItem(EquipableItem item)
    {
        return AddEquipableItem(item.id);
    }

    public override ComponentStorage Save(SavePass savePass)
    {
        return new ItemShopSaveData { savePass = savePass, pageCount = Pages.Count, items = SaveItems() };
    }

    public override void Load(ComponentStorage storage)
    {
        ItemShopSaveData data = (ItemShopSaveData)storage;
        LoadItems(data.pageCount, data.items);
    }
}
