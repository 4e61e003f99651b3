// Stand-in for the Android store and sign-in plugin (not rebuilt): in-app billing, with the members
// the game's BillingService calls. It answers unpaid: setting up and listing succeed, a purchase
// fails and nothing is owned. Only a test's own call to SetPurchased makes a product bought.
// Every answer comes through the static events on the next frame.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("Game.Tests")]

/// <summary>Google Play billing's response codes, as a BillingResult carries them.</summary>
public static class BillingResponseCodes
{
    public const int BILLING_RESPONSE_RESULT_OK = 0;
    public const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;
    public const int BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 8;

    public static string Print(int code)
    {
        switch (code)
        {
            case BILLING_RESPONSE_RESULT_OK: return "BILLING_RESPONSE_RESULT_OK";
            case BILLING_RESPONSE_RESULT_USER_CANCELED: return "BILLING_RESPONSE_RESULT_USER_CANCELED";
            case BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED: return "BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED";
            default: return "Unknown response code " + code;
        }
    }
}

/// <summary>A product's details as the store lists them.</summary>
public class GoogleProductTemplate
{
}

/// <summary>The purchase a billing answer is about.</summary>
public class BillingPurchase
{
    public string SKU { get; private set; }

    internal BillingPurchase(string sku)
    {
        SKU = sku;
    }
}

public class BillingResult
{
    public int Response { get; private set; }
    public string Message { get; private set; }
    public BillingPurchase Purchase { get; private set; }

    public bool IsSuccess
    {
        get { return Response == BillingResponseCodes.BILLING_RESPONSE_RESULT_OK; }
    }

    internal BillingResult(int response, string message, string sku)
    {
        Response = response;
        Message = message;
        Purchase = new BillingPurchase(sku);
    }
}

/// <summary>The products the store lists and the ones the player owns.</summary>
public class BillingInventory
{
    private readonly List<GoogleProductTemplate> m_products = new List<GoogleProductTemplate>();
    internal readonly HashSet<string> m_purchased = new HashSet<string>();

    public List<GoogleProductTemplate> Products
    {
        get { return m_products; }
    }

    public bool IsProductPurchased(string sku)
    {
        return sku != null && m_purchased.Contains(sku);
    }
}

public class AndroidInAppPurchaseManager : MonoBehaviour
{
    public static event Action<BillingResult> ActionBillingSetupFinished;
    public static event Action<BillingResult> ActionRetrieveProducsFinished;
    public static event Action<BillingResult> ActionProductPurchased;
    public static event Action<BillingResult> ActionProductConsumed;

    private static AndroidInAppPurchaseManager s_client;

    private readonly BillingInventory m_inventory = new BillingInventory();

    public static AndroidInAppPurchaseManager Client
    {
        get
        {
            if (s_client == null)
            {
                s_client = GooglePlayPlugin.Create<AndroidInAppPurchaseManager>();
            }
            return s_client;
        }
    }

    public BillingInventory Inventory
    {
        get { return m_inventory; }
    }

    /// <summary>The test's hook, not the plugin's API: the player has paid for the product, so it is owned
    /// and a purchase of it goes through. Nothing else sets a purchase.</summary>
    internal static void SetPurchased(string sku)
    {
        Client.m_inventory.m_purchased.Add(sku);
    }

    public void Connect()
    {
        GooglePlayPlugin.Later(this, () => Raise(ActionBillingSetupFinished, BillingResponseCodes.BILLING_RESPONSE_RESULT_OK, "Billing set up", null));
    }

    public void RetrieveProducDetails()
    {
        GooglePlayPlugin.Later(this, () => Raise(ActionRetrieveProducsFinished, BillingResponseCodes.BILLING_RESPONSE_RESULT_OK, "Products retrieved", null));
    }

    public void Purchase(string sku)
    {
        GooglePlayPlugin.Later(this, () =>
        {
            if (m_inventory.IsProductPurchased(sku))
            {
                Raise(ActionProductPurchased, BillingResponseCodes.BILLING_RESPONSE_RESULT_OK, "Purchased", sku);
            }
            else
            {
                Raise(ActionProductPurchased, BillingResponseCodes.BILLING_RESPONSE_RESULT_USER_CANCELED, "The purchase was not paid", sku);
            }
        });
    }

    public void Consume(string sku)
    {
        GooglePlayPlugin.Later(this, () =>
        {
            if (m_inventory.m_purchased.Remove(sku))
            {
                Raise(ActionProductConsumed, BillingResponseCodes.BILLING_RESPONSE_RESULT_OK, "Consumed", sku);
            }
            else
            {
                Raise(ActionProductConsumed, BillingResponseCodes.BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED, "The product is not owned", sku);
            }
        });
    }

    private static void Raise(Action<BillingResult> action, int response, string message, string sku)
    {
        if (action != null)
        {
            action(new BillingResult(response, message, sku));
        }
    }
}
