// The start, online: the player signs in to Google Play, uploads a save through the save sync menu, is refused a
// class by the unpaid store, browses the gem shop's tier and tries the gold exchange.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Beldavik;
using Beldavik.Saving;
using Beldavik.UI;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class OnlineScene
{
    static void Done(IAsyncTask task)
    {
        Host.RunUntil(() => !task.IsRunning, 5f);
    }

    public static void Run()
    {
        Console.WriteLine("== Online ==");
        Host.Reset();
        string cloud = Path.Combine(Application.persistentDataPath, "GooglePlaySavedGames");
        if (Directory.Exists(cloud)) Directory.Delete(cloud, true);
        var ids = ScriptableObject.CreateInstance<OnlineProductID>();
        foreach (var (field, value) in new (string, object)[] { ("m_rangerClassID", "class.ranger"), ("m_mageClassID", "class.mage"),
            ("m_smallGemPackID", "gems.small"), ("m_mediumGemPackID", "gems.medium"), ("m_largeGemPackID", "gems.large"), ("m_smallGemPackSize", 10) })
            Host.Set(ids, field, value);
        Host.RegisterResource("Data/online_product_id", ids);
        var items = ScriptableObject.CreateInstance<ItemDatabaseAsset>();
        items.usableItems = new List<UsableItem> { new UsableItem { id = 0, displayName = "Health Potion", maxStackSize = 5, gemPrice = 3, onlinePriceType = ItemPriceType.Gems } };
        items.equipableItems = new List<EquipableItem> { new EquipableItem { id = 0, type = EquipableType.Fists },
            new EquipableItem { id = 1, type = EquipableType.Sword, displayName = "Sword", goldPrice = 40 },
            new EquipableItem { id = 2, type = EquipableType.Helmet, displayName = "Crown", requiredLevel = 9, goldPrice = 90 } };
        Type tierType = typeof(GemShop).GetNestedType("ItemTier", System.Reflection.BindingFlags.NonPublic);
        var tier = Activator.CreateInstance(tierType);
        Host.Set(tier, "items", new[] { new ItemStack { id = 0, stackSize = 3 }, new ItemStack { itemType = ItemType.Equipable, id = 1 },
            new ItemStack { itemType = ItemType.Equipable, id = 2 } });
        var tiers = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(tierType));
        tiers.Add(tier);

        Inventory inventory = null;
        MenuStateMachine menus = null;
        UIDialogBox dialog = null;
        UISaveSyncMenu sync = null;
        UIGemShopScreen shop = null;
        UIGoldExchangeScreen exchange = null;
        Host.Load(() =>
        {
            new GameObject("MasterAudio").AddComponent<DarkTonic.MasterAudio.MasterAudio>();
            Add<SaveSystem>(new GameObject("SaveSystem"), "m_cloudStorageUploadInterval", 1f, "m_maxAutoSaves", 1);
            var snapshot = new GameObject("SnapshotCamera");
            Add<SaveSnapshotCamera>(snapshot, "m_camera", snapshot.AddComponent<Camera>(), "m_screenshotWidth", 320, "m_screenshotHeight", 180);
            new GameObject("GooglePlay").AddComponent<GooglePlayService>();
            Add<CurrencyService>(new GameObject("Currency"), "m_exchangeRate", 2.5f);
            Add<ItemDatabase>(new GameObject("Items"), "m_databaseAsset", items);
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<PlayerController>();
            player.AddComponent<PlayerClassManager>();
            player.AddComponent<PlayerCharacter>();
            inventory = Add<Inventory>(player, "m_startPageCount", 1, "m_maxSlotsPerPage", 8);
            Add<GemShop>(new GameObject("GemShop"), "m_levelRange", 3, "m_itemTiers", tiers).transform.SetParent(player.transform);

            // the menus: the dialog and loading boxes, the save sync menu, the gem shop and the gold exchange
            menus = new GameObject("Menus").AddComponent<MenuStateMachine>();
            dialog = ItemScene.Widgets(Add<UIDialogBox>(new GameObject("Dialog"), "m_id", "Dialog", "m_stateMachine", menus), menus.transform);
            var loading = ItemScene.Widgets(Add<UILoadingDialogBox>(new GameObject("Loading"), "m_id", "Loading", "m_stateMachine", menus), menus.transform);
            var entry = ItemScene.Widgets(new GameObject("Entry").AddComponent<UISyncSaveGameEntry>(), menus.transform);
            sync = ItemScene.Widgets(Add<UISaveSyncMenu>(new GameObject("Sync"), "m_id", "Sync", "m_dialogBox", dialog, "m_loadingDialogBox", loading,
                "m_saveEntryTemplate", entry.gameObject, "m_localSaveEntryRoot", new GameObject("Local").transform, "m_cloudSaveEntryRoot", new GameObject("Cloud").transform), menus.transform);
            var slot = ItemScene.Widgets(new GameObject("Slot").AddComponent<UIGemShopSlot>(), menus.transform);
            shop = ItemScene.Widgets(Add<UIGemShopScreen>(new GameObject("GemShopScreen"), "m_id", "GemShop", "m_stateMachine", menus, "m_dialogBox", dialog,
                "m_itemSlotTemplate", slot.gameObject, "m_numberOfSlots", 4), menus.transform);
            exchange = ItemScene.Widgets(Add<UIGoldExchangeScreen>(new GameObject("Exchange"), "m_id", "Exchange", "m_dialogBox", dialog), menus.transform);
            Host.Set(menus, "m_states", new MenuState[] { dialog, loading, sync, shop, exchange });
            Host.AddPersistentListener(Host.Get<UnityEngine.Events.UnityEvent>(shop, "m_onShowGoldExchangeScreen"), menus, "PushState", "Exchange");
            foreach (MenuState state in new MenuState[] { sync, exchange })
                Host.AddPersistentListener(Host.Get<UnityEngine.Events.UnityEvent>(state, "m_onGoBack"), menus, "PopState");
        });
        Host.Step();
        if (SaveSystem.SaveGameManager.CurrentProfile == null) SaveSystem.SaveGameManager.CreateDefaultCharacterProfile();

        GooglePlayTask signIn = GooglePlayService.Connect();
        Done(signIn);
        Console.WriteLine($"Signed in to Google Play: {GooglePlayService.IsConnected} (cloud storage available: {SaveSystem.CloudStorage.IsAvailable})");

        SaveSystem.SaveGame("By the well");
        Host.Run(0.2f);
        menus.PushState("Sync");
        Host.Run(0.5f);
        foreach (UISyncSaveGameEntry local in Host.Get<Transform>(sync, "m_localSaveEntryRoot").GetComponentsInChildren<UISyncSaveGameEntry>())
            if (local.SaveGame.Title == "By the well") Host.Click(local.gameObject);
        sync.UploadSave();
        Host.Run(0.5f);
        foreach (UISyncSaveGameEntry saved in Host.Get<Transform>(sync, "m_cloudSaveEntryRoot").GetComponentsInChildren<UISyncSaveGameEntry>())
            Console.WriteLine($"In the cloud: \"{saved.SaveGame.Title}\" with its screenshot ({((CloudSaveGame)saved.SaveGame).Screenshot.Length} bytes)");
        sync.GoBack();

        GooglePlayTask purchase = GooglePlayService.Billing.PurchaseProduct(ids.RangerClassID);
        Done(purchase);
        Console.WriteLine($"Buying the ranger: {(purchase.Success ? "bought" : "refused, " + purchase.Error)}; the ranger can be played: {inventory.GetComponent<PlayerClassManager>().ChangeClass(PlayerClassType.Ranger)}");

        shop.Open();
        foreach (UIGemShopSlot offer in Host.Get<UIGemShopSlot[]>(shop, "m_slots"))
        {
            if (offer.IsHidden) continue;
            string name = offer.Content == ItemType.Usable ? ItemDatabase.GetUsable(offer.ContentID).displayName : ItemDatabase.GetEquipable(offer.ContentID).displayName;
            Console.WriteLine($"The gem shop offers {name} for {offer.ContentPrice} {offer.PriceType}");
        }
        Host.Get<UIGemShopSlot[]>(shop, "m_slots")[0].OnPointerDown(null);
        shop.MakeTransaction();
        Console.WriteLine($"Buying a potion with {CurrencyService.Gems} gems: \"{Host.Get<Text>(dialog, "m_content").text}\"");
        Host.Click(Host.Get<Button>(dialog, "m_okButton").gameObject);
        inventory.AddGold(50);
        Host.Get<UIGemShopSlot[]>(shop, "m_slots")[1].OnPointerDown(null);
        shop.MakeTransaction();
        Console.WriteLine($"Bought the sword for gold: {inventory.GetNumberOfItems(ItemType.Equipable, 1)} sword, {inventory.Gold} gold left");
        shop.ShowGoldExchangeScreen();
        exchange.ExchangeGems(4);
        Console.WriteLine($"Exchanging 4 gems for gold: \"{Host.Get<Text>(dialog, "m_content").text}\"");
        Host.Click(Host.Get<Button>(dialog, "m_okButton").gameObject);
        exchange.GoBack();
        shop.Close();
        Host.Run(0.2f);
        Console.WriteLine($"Leaving the shop saved the game: {SaveSystem.SaveGameManager.GetSaveGame(0).Type}");
        GooglePlayService.Disconnect();
    }
}
