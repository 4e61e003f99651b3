/*
 * Wraps the Android in-app billing client behind GooglePlayTask objects and applies purchases to
 * the game. Connecting runs a chain: connect the client, fetch product details, then scan the
 * inventory to unlock owned classes and consume leftover gem packs. Each kind of request has its
 * own task slot field; a non-null slot means that request is in flight, so a second call returns
 * null until FinishAsyncTask clears it. Each request subscribes a one-shot handler to a static
 * AndroidInAppPurchaseManager event, and the handler unsubscribes itself first. Class purchases
 * are written to cloud storage, and gem packs are consumed and credited to CurrencyService.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Beldavik.Saving;

namespace Beldavik
{
    public class BillingService : MonoBehaviour, IBillingService
    {
        /// <summary>
        /// State of the billing connection as callers see it; FakeDisconnected marks a client that
        /// is still connected underneath but reported as disconnected after Disconnect.
        /// </summary>
        enum State
        {
            Disconnected,
            Connected,
            Connecting,
            FakeDisconnected
        }

        /// <summary>
        /// Task returned by Connect; it stays set through the whole connect, product-fetch and
        /// inventory chain.
        /// </summary>
        GooglePlayTask m_masterConnectTask;
        /// <summary>
        /// Shared by ConnectClient and RetriveProductDetails, which run one after the other in
        /// OnConnect, so the slot is free again before the second step starts.
        /// </summary>
        GooglePlayTask m_secondaryConnectTask;
        /// <summary>
        /// Each slot holds the task of one in-flight request of that kind until FinishAsyncTask
        /// nulls it; m_purchaseTask stays set across the consume that follows a gem pack purchase.
        /// </summary>
        GooglePlayTask m_resetInventoryTask;
        GooglePlayTask m_purchaseTask;
        GooglePlayTask m_consumeTask;
        State m_state;
        /// <summary>
        /// Product IDs, gem pack sizes and icons, loaded once in Awake from a Resources asset.
        /// </summary>
        OnlineProductID m_onlineProductID;

        public List<GoogleProductTemplate> Products
        { get { return AndroidInAppPurchaseManager.Client.Inventory.Products; } }

        void Awake()
        {
            m_state = State.Disconnected;
            // Resources.Load returns null when no asset exists at this path, and every product
            // check below dereferences the result.
            m_onlineProductID = Resources.Load<OnlineProductID>("Data/online_product_id");
        }

        public GooglePlayTask Connect()
        {
            // A connect already in progress gets null rather than a second task.
            if (m_masterConnectTask != null)
                return null;
            GooglePlayTask task = CreateNewAsyncTask(ref m_masterConnectTask);
            // From Disconnected the full connect chain runs; from FakeDisconnected the client is
            // still connected underneath, so the task completes at once without contacting the
            // billing service.
            if (m_state == State.Disconnected)
            {
                StartCoroutine(OnConnect());
            }
            else if (m_state == State.FakeDisconnected)
            {
                m_state = State.Connected;
                FinishAsyncTask(true, null, ref m_masterConnectTask);
            }
            return task;
        }

        public void Disconnect()
        {
            if (m_state == State.Connected)
            {
                // Only changes the local state; the client stays connected, so the next Connect
                // can finish immediately, and IsProductPurchased reports false in the meantime.
                m_state = State.FakeDisconnected;
            }
        }

        IEnumerator OnConnect()
        {
             
            // Set before the first yield so the state reflects the running chain.
            m_state = State.Connecting;
            GooglePlayTask task = ConnectClient();
            // The coroutine yields on the task and only then reads its Success and Error.
            yield return task;
             
            // check for errors
            if (!task.Success)
            {
                // Any failure in the chain returns to Disconnected and passes the error on through
                // the master task.
                m_state = State.Disconnected;
                FinishAsyncTask(false, task.Error, ref m_masterConnectTask);
                yield break;
            } 
             
            // retrieve product details
            task = RetriveProductDetails();
            yield return task; 
             
            // check for errors
            if (!task.Success)
            {
                m_state = State.Disconnected;
                FinishAsyncTask(false, task.Error, ref m_masterConnectTask);
                yield break;
            }
             
            // process inventory (do consumeing here)
            yield return StartCoroutine(ParseInventory()); 
             
            m_state = State.Connected;
            FinishAsyncTask(true, null, ref m_masterConnectTask);
        }

        GooglePlayTask ConnectClient()
        {
            if (m_secondaryConnectTask != null)
                return null;

            GooglePlayTask task = CreateNewAsyncTask(ref m_secondaryConnectTask);
            // The handler is subscribed before Connect is called, so a result raised during that
            // call is still received.
            AndroidInAppPurchaseManager.ActionBillingSetupFinished += HandleConnectionResult;
            AndroidInAppPurchaseManager.Client.Connect();
            return task;
        }

        void HandleConnectionResult(BillingResult result)
        {
            // Unsubscribing first makes the handler fire once per request;
            // BillingResponseCodes.Print turns the response code into the error text.
            AndroidInAppPurchaseManager.ActionBillingSetupFinished -= HandleConnectionResult;
            if (result.IsSuccess)
            {
                FinishAsyncTask(true, null, ref m_secondaryConnectTask);
            }
            else
            {
                FinishAsyncTask(false, "Connection to billing service failed: " + BillingResponseCodes.Print(result.Response), ref m_secondaryConnectTask);
            }
        }

        GooglePlayTask RetriveProductDetails()
        {
            if (m_secondaryConnectTask != null)
                return null;

            GooglePlayTask task = CreateNewAsyncTask(ref m_secondaryConnectTask);
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += HandleRetrieveProductsResult;
            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
            return task;
        }

        void HandleRetrieveProductsResult(BillingResult result)
        {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= HandleRetrieveProductsResult; 
            if (result.IsSuccess)
            {
                FinishAsyncTask(true, null, ref m_secondaryConnectTask);
            }
            else
            {
                FinishAsyncTask(false, "Failed to retreive user products: " + BillingResponseCodes.Print(result.Response), ref m_secondaryConnectTask);
            }
        }

        /// <summary>
        /// Re-applies purchases the account already owns: class products are unlocked again, and
        /// each owned gem pack is consumed so its gems are credited in OnProductConsumed.
        /// </summary>
        IEnumerator ParseInventory()
        {
            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(m_onlineProductID.RangerClassID))
            {
                UnlockPlayerClass(PlayerClassType.Ranger);
            }

            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(m_onlineProductID.MageClassID))
            {
                UnlockPlayerClass(PlayerClassType.Mage);
            }
              
            // handle small pack.
            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(m_onlineProductID.SmallGemPackID))
            {
                // Packs are consumed one at a time, because ConsumeProduct refuses a second
                // request while m_consumeTask is set.
                yield return ConsumeProduct(m_onlineProductID.SmallGemPackID);
            }

            // handle medium pack.
            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(m_onlineProductID.MediumGemPackID))
            {
                yield return ConsumeProduct(m_onlineProductID.MediumGemPackID);
            }

            // handle large pack.
            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(m_onlineProductID.LargeGemPackID))
            {
                yield return ConsumeProduct(m_onlineProductID.LargeGemPackID);
            }
        } 
          
        public bool IsProductPurchased(string productID)
        {
            bool result = false;
            // Returns false in every state other than Connected, including FakeDisconnected and
            // Connecting, without asking the client.
            if (m_state == State.Connected)
            {
                result = AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(productID);
            }
            Debug.LogFormat("*** BillingService.IsProductPurchased: {0} | {1} ***", productID, result);
            return result;
        }

        public bool IsProductNonConsumable(string productID)
        {
            // Only the two class products count as non-consumable; every other ID, unknown ones
            // included, is treated as consumable.
            return (productID == m_onlineProductID.RangerClassID) ||
                (productID == m_onlineProductID.MageClassID);
        }

        /// <summary>
        /// Consumes every owned product, classes included, so they can be bought again; it does not
        /// check the connection state.
        /// </summary>
        public GooglePlayTask ClearInventory()
        {
            if (m_resetInventoryTask != null)
                return null;

            GooglePlayTask task = CreateNewAsyncTask(ref m_resetInventoryTask);
            Debug.Log("*** BillingService.ClearInventory: Start ***");
            StartCoroutine(ClearInventoryAsync());
            return task;
        }

        IEnumerator ClearInventoryAsync()
        { 
            // Gem packs consumed here are still credited by OnProductConsumed, like any other
            // consume.
            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(m_onlineProductID.RangerClassID))
            {
                Debug.LogFormat("*** BillingService.ClearInventory: {0} ***", m_onlineProductID.RangerClassID);
                yield return ConsumeProduct(m_onlineProductID.RangerClassID);
            }

            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(m_onlineProductID.MageClassID))
            {
                Debug.LogFormat("*** BillingService.ClearInventory: {0} ***", m_onlineProductID.MageClassID);
                yield return ConsumeProduct(m_onlineProductID.MageClassID);
            }

            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(m_onlineProductID.SmallGemPackID))
            {
                Debug.LogFormat("*** BillingService.ClearInventory: {0} ***", m_onlineProductID.SmallGemPackID);
                yield return ConsumeProduct(m_onlineProductID.SmallGemPackID);
            }

            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(m_onlineProductID.MediumGemPackID))
            {
                Debug.LogFormat("*** BillingService.ClearInventory: {0} ***", m_onlineProductID.MediumGemPackID);
                yield return ConsumeProduct(m_onlineProductID.MediumGemPackID);
            }

            if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(m_onlineProductID.LargeGemPackID))
            {
                Debug.LogFormat("*** BillingService.ClearInventory: {0} ***", m_onlineProductID.LargeGemPackID);
                yield return ConsumeProduct(m_onlineProductID.LargeGemPackID);
            }

            Debug.Log("*** BillingService.ClearInventory: Finished ***");
            // Finishes with success however the individual consumes ended.
            FinishAsyncTask(true, null, ref m_resetInventoryTask);
        }

        public GooglePlayTask PurchaseProduct(string productID)
        {
            if (m_purchaseTask != null)
                return null;

            // Outside the Connected state no request is sent and null is returned.
            if (m_state == State.Connected)
            {
                GooglePlayTask task = CreateNewAsyncTask(ref m_purchaseTask);
                AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
                Debug.LogFormat("*** BillingService.PurchaseProduct: {0} ***", productID);
                AndroidInAppPurchaseManager.Client.Purchase(productID);
                return task;
            }
            return null;
        }

        void OnProductPurchased(BillingResult result)
        {
            AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;
            if (result.IsSuccess)
            {
                Debug.LogFormat("*** BillingService.OnProductPurchased: {0} ***", result.Purchase.SKU); 
                // Class purchases finish the purchase task here; gem packs leave it open until
                // OnProductConsumed closes it after the gems are credited.
                if (result.Purchase.SKU == m_onlineProductID.RangerClassID)
                {
                    UnlockPlayerClass(PlayerClassType.Ranger);
                    FinishAsyncTask(true, null, ref m_purchaseTask);
                }
                else if (result.Purchase.SKU == m_onlineProductID.MageClassID)
                {
                    UnlockPlayerClass(PlayerClassType.Mage);
                    FinishAsyncTask(true, null, ref m_purchaseTask);
                }
                else if (result.Purchase.SKU == m_onlineProductID.SmallGemPackID)
                {
                    // The returned consume task is not kept; completion is tracked through
                    // m_consumeTask and m_purchaseTask.
                    ConsumeProduct(m_onlineProductID.SmallGemPackID);
                }
                else if (result.Purchase.SKU == m_onlineProductID.MediumGemPackID)
                {
                    ConsumeProduct(m_onlineProductID.MediumGemPackID);
                }
                else if (result.Purchase.SKU == m_onlineProductID.LargeGemPackID)
                {
                    ConsumeProduct(m_onlineProductID.LargeGemPackID);
                } 
            }
            else
            {
                Debug.Log("*** BillingService.OnProductPurchased: Failed ***"); 
                // The billing result message becomes the task error.
                FinishAsyncTask(false, result.Message, ref m_purchaseTask);
            }
        }

        GooglePlayTask ConsumeProduct(string productID)
        {
            // Only one consume may be outstanding; a second call returns null and nothing is sent
            // to the client.
            if (m_consumeTask != null)
                return null;

            GooglePlayTask task = CreateNewAsyncTask(ref m_consumeTask);
            AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
            Debug.LogFormat("*** BillingService.ConsumeProduct: {0} ***", productID);
            AndroidInAppPurchaseManager.Client.Consume(productID);
            return task;
        }

        void OnProductConsumed(BillingResult result)
        {
            AndroidInAppPurchaseManager.ActionProductConsumed -= OnProductConsumed;
            // A failed consume also fails the purchase task; when the consume came from
            // ParseInventory or ClearInventory, m_purchaseTask is null and that call does nothing.
            if (!result.IsSuccess)
            {
                Debug.Log("*** BillingService.OnProductConsumed: Failed ***");
                FinishAsyncTask(false, result.Message, ref m_consumeTask);
                FinishAsyncTask(false, result.Message, ref m_purchaseTask);
                return;
            }

            Debug.LogFormat("*** BillingService.OnProductConsumed: {0} ***", result.Purchase.SKU);
            // Adds the pack size from the asset, e.g. a balance of 50 with a SmallGemPackSize of
            // 100 becomes 150; class SKUs get no credit.
            if (result.Purchase.SKU == m_onlineProductID.SmallGemPackID)
            {
                CurrencyService.Gems += m_onlineProductID.SmallGemPackSize;
            }
            else if (result.Purchase.SKU == m_onlineProductID.MediumGemPackID)
            {
                CurrencyService.Gems += m_onlineProductID.MediumGemPackSize;
            }
            else if (result.Purchase.SKU == m_onlineProductID.LargeGemPackID)
            {
                CurrencyService.Gems += m_onlineProductID.LargeGemPackSize;
            }

            // The consume task finishes first, then the purchase task that was waiting on it, if
            // there is one.
            FinishAsyncTask(true, null, ref m_consumeTask);
            FinishAsyncTask(true, null, ref m_purchaseTask);
        }

        /// <summary>
        /// Updates the live PlayerClassManager only when a player exists, but always saves the
        /// unlock; the key is built from the enum name, so Ranger is stored under Player.Ranger.
        /// </summary>
        void UnlockPlayerClass(PlayerClassType playerClass)
        {
            Debug.Log("*** BillingService.UnlockPlayerClass ***");
            PlayerController playerController = PlayerController.GetInstance();
            if (playerController != null)
            {
                PlayerClassManager playerClassManager = playerController.GetComponent<PlayerClassManager>();
                playerClassManager.UnlockPlayerClass(playerClass);
            } 
            SaveSystem.CloudStorage.SetBool(string.Format("Player.{0}", playerClass), true);
        }

        /// <summary>
        /// Writes false under the same key as UnlockPlayerClass but leaves any live
        /// PlayerClassManager unchanged.
        /// </summary>
        void LockPlayerClass(PlayerClassType playerClass)
        {
            Debug.Log("*** BillingService.LockPlayerClass ***"); 
            SaveSystem.CloudStorage.SetBool(string.Format("Player.{0}", playerClass), false);
        }

        public Sprite GetProductIcon(string productID)
        {
            return m_onlineProductID.GetIconByID(productID);
        }

        /// <summary>
        /// Returns null if the slot is taken; otherwise stores the new task in the caller's field
        /// through ref and returns it.
        /// </summary>
        GooglePlayTask CreateNewAsyncTask(ref GooglePlayTask task)
        {
            if (task != null)
                return null;
            task = new GooglePlayTask();
            return task;
        }

        /// <summary>
        /// Result fields are set before Finish so anything awaiting the task can read them, and the
        /// slot is cleared afterwards so a new request of that kind can start; an empty slot makes
        /// the call do nothing.
        /// </summary>
        void FinishAsyncTask(bool success, string error, ref GooglePlayTask task)
        {
            if (task != null)
            {
                task.Success = success;
                task.Error = error;
                task.Finish();
                task = null;
            }
        }
    } 
}
