/*
 * In-app purchase service. Connect, PurchaseProduct and ClearInventory return GooglePlayTask
 * handles. Product lists, purchase and consumable status, and icons are read by product ID string.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Beldavik
{
    public interface IBillingService
    {
        List<GoogleProductTemplate> Products { get; }
        GooglePlayTask Connect();
        void Disconnect();
        bool IsProductPurchased(string productID);
        bool IsProductNonConsumable(string productID);
        GooglePlayTask PurchaseProduct(string productID);
        GooglePlayTask ClearInventory();
        Sprite GetProductIcon(string productID);
    }
}
