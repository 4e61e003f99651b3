/*
 * Tests sign-in, cloud storage, save sync, billing and the gem shop against scenes built in code.
 * Each test instance points persistent data at its own temporary folder, and Dispose deletes that
 * folder. Services registers the product IDs and builds the save system, snapshot camera,
 * connection and currency objects in one load. Connect and Buy wait on those services; Buy marks a
 * product as paid before purchasing it, so the billing succeeds. State builds menu states and
 * registers each one with its stack. The tests drive the UI by clicking and check dialog texts,
 * currency, class ownership and the files written under the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Beldavik;
using Beldavik.Saving;
using Beldavik.UI;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OnlineTests : SceneTest
{
    /// <summary>
    /// A fresh Guid in "N" form gives each test instance its own folder, so saves and cloud
    /// snapshots from one test never reach another.
    /// </summary>
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "beldavik-online-" + Guid.NewGuid().ToString("N"));

    public OnlineTests()
    {
        // Host is static and shared by every test class, so this flag is switched back off in
        // Dispose.
        Host.ThrowExceptions = true;
        // Local saves and the GooglePlaySavedGames folders that the tests inspect (the cloud
        // snapshot and the uploaded save folders) are all built from m_dir.
        Host.SetPersistentDataPath(m_dir);
        // Resets the Dialogue System's persistent data but keeps the loaded databases, so each
        // test starts from the same dialogue state.
        PersistentDataManager.Reset(DatabaseResetOptions.KeepAllLoaded);
    }

    public override void Dispose()
    {
        while (TimeManager.IsPaused) TimeManager.UnPause();
        // Turned off before teardown, so the scene reset runs without the setting this test turned
        // on.
        Host.ThrowExceptions = false;
        // Disconnects while the services still exist; base.Dispose then resets the Host.
        if (GooglePlayService.IsConnected) GooglePlayService.Disconnect();
        base.Dispose();
        // Deleted last, after the Host reset, with recursive set so the nested save folders go
        // too.
        if (Directory.Exists(m_dir)) Directory.Delete(m_dir, true);
    }

    /// <summary>The save system (made unless the player's world has one, with the given fields), its snapshot camera, the Google Play services and the
    /// currency (2.5 gold a gem); the store sells the ranger, the mage and packs of 10, 50 and 100 gems.</summary>
    static void Services(params object[] saveSystemFields)
    {
        // Registered before Host.Load so the billing side can find it once the services start. The
        // pack sizes are what a purchase credits: Buy("gems10") gives 10 gems.
        Host.RegisterResource("Data/online_product_id", ItemTests.Set(ScriptableObject.CreateInstance<OnlineProductID>(), "m_rangerClassID", "ranger",
            "m_mageClassID", "mage", "m_smallGemPackID", "gems10", "m_mediumGemPackID", "gems50", "m_largeGemPackID", "gems100",
            "m_smallGemPackSize", 10, "m_mediumGemPackSize", 50, "m_largeGemPackSize", 100));
        Host.Load(() =>
        {
            // ItemTests.Player() may already have built a SaveSystem; it is reused so there is
            // only one, and the given name/value fields are applied either way.
            var saves = UnityEngine.Object.FindObjectOfType<SaveSystem>();
            ItemTests.Set(saves != null ? saves : new GameObject("Saves").AddComponent<SaveSystem>(), saveSystemFields);
            var snapshot = new GameObject("Snapshot");
            // The 64×36 camera renders the screenshot that an upload stores as cover.png.
            ItemTests.Add<SaveSnapshotCamera>(snapshot, "m_camera", snapshot.AddComponent<Camera>(), "m_screenshotWidth", 64, "m_screenshotHeight", 36);
            new GameObject("GooglePlay").AddComponent<GooglePlayService>();
            // At 2.5 gold a gem, exchanging 2 gems gives 5 gold, as the gem shop test checks.
            ItemTests.Add<CurrencyService>(new GameObject("Currency"), "m_exchangeRate", 2.5f);
        });
        // Saving needs a current profile; one is created only if none exists yet.
        if (SaveSystem.SaveGameManager.CurrentProfile == null) SaveSystem.SaveGameManager.CreateDefaultCharacterProfile();
    }

    static void Connect()
    {
        GooglePlayService.Connect();
        // IsSyncing must also be false because the cloud snapshot is read after sign-in, and the
        // gem and class checks made right after Connect depend on it. The wait gives up after 5
        // seconds and fails the test.
        Assert.True(Host.RunUntil(() => GooglePlayService.IsConnected && !SaveSystem.CloudStorage.IsSyncing, 5f));
    }

    /// <summary>
    /// Only waits for the task to finish, up to 5 seconds; callers check Success and Error
    /// themselves.
    /// </summary>
    static void Wait(IAsyncTask task) { Assert.True(Host.RunUntil(() => !task.IsRunning, 5f)); }

    /// <summary>The test pays for the product on the store's stand-in, then buys it as the game does.</summary>
    static void Buy(string sku)
    {
        // Without this mark the purchase fails with "The purchase was not paid", as the store test
        // shows.
        AndroidInAppPurchaseManager.SetPurchased(sku);
        GooglePlayTask task = GooglePlayService.Billing.PurchaseProduct(sku);
        Wait(task);
        Assert.True(task.Success);
    }

    /// <summary>
    /// Reads the store client's inventory directly, so a consumed gem pack or a cleared product
    /// reads false.
    /// </summary>
    static bool Owned(string sku) { return AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(sku); }

    /// <summary>A state of the menu stack, named by its class, with the given fields and its widgets wired.</summary>
    static T State<T>(MenuStateMachine stack, params object[] fields) where T : MenuState
    {
        // The state is parented under the stack, and its id is set to the class name so PushState
        // can find it by that name.
        T state = ItemTests.Wire(ItemTests.Set(new GameObject(typeof(T).Name).AddComponent<T>(), fields), stack.transform);
        Host.Set(state, "m_id", typeof(T).Name);
        // Only set when the class has such a non-public instance field.
        if (typeof(T).GetField("m_stateMachine", BindingFlags.Instance | BindingFlags.NonPublic) != null) Host.Set(state, "m_stateMachine", stack);
        // Rebuilt on every call, inactive children included, so the stack holds every state
        // created so far.
        Host.Set(stack, "m_states", stack.GetComponentsInChildren<MenuState>(true));
        return state;
    }

    static void Press(Component owner, string button) { Host.Click(Host.Get<Button>(owner, button).gameObject); }

    static string Text(Component owner, string field) { return Host.Get<Text>(owner, field).text; }

    [Fact]
    public void TheAccountConnectsOnTheFirstVisitAndOnItsButtonAndADisconnectDropsEveryService()
    {
        Services();
        UIAccountMenu account = null;
        UIDialogBox box = null;
        Host.Load(() =>
        {
            var stack = ItemTests.Add<MenuStateMachine>(new GameObject("Menus"), "m_startState", "Main");
            box = State<UIDialogBox>(stack);
            account = State<UIAccountMenu>(stack, "m_dialogBox", box, "m_loadingBox", State<UILoadingDialogBox>(stack));
        });
        int connected = 0;
        // Counts the Connected events: one for each successful connect, none for a failed one.
        GooglePlayService.Connected += () => connected++;
        var mainScreen = Count(account, "m_onShowMainScreen");
        // Marked paid before the first connect, so billing reports the mage as owned once it
        // connects.
        AndroidInAppPurchaseManager.SetPurchased("mage");

        // the first visit connects sign-in, the cloud saves and billing, then tells it and shows the main screen
        Assert.True(Host.RunUntil(() => box.IsOpen, 5f));
        Assert.Equal("Successfuly connected to Google Play services!", Text(box, "m_content"));
        Press(box, "m_okButton");
        // One step after OK, both the Connected event and the main-screen event have fired exactly
        // once.
        Host.Step();
        Assert.Equal((1, 1), (connected, mainScreen()));
        Assert.True(GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED && SaveSystem.CloudStorage.IsAvailable);
        Assert.True(GooglePlayService.Billing.IsProductPurchased("mage") && Host.Get<Button>(account, "m_syncSavesButton").interactable);

        // its button disconnects all three and turns the cloud buttons off; pressed again it connects
        Press(account, "m_googlePlayServiceButton");
        // Disconnecting through the button takes effect at once, with no wait needed.
        Assert.False(GooglePlayService.IsConnected || SaveSystem.CloudStorage.IsAvailable || GooglePlayService.Billing.IsProductPurchased("mage"));
        Assert.Equal(GPConnectionState.STATE_DISCONNECTED, GooglePlayConnection.State);
        Assert.False(Host.Get<Button>(account, "m_syncSavesButton").interactable || Host.Get<Button>(account, "m_resetPurchasesButton").interactable);
        Assert.Equal("(Disconnected)", Text(account, "m_googlePlayServiceStatus"));
        Press(account, "m_googlePlayServiceButton");
        // Connecting again is asynchronous, so the test waits on the status label.
        Assert.True(Host.RunUntil(() => Text(account, "m_googlePlayServiceStatus") == "(Connected)", 5f));
        Assert.True(GooglePlayService.Billing.IsProductPurchased("mage") && connected == 2);

        // a failed sign-in reports its code and leaves everything disconnected
        GooglePlayService.Disconnect();
        // Only the next sign-in fails; the Connect that follows sees the given result code.
        GooglePlayConnection.FailNextSignIn(GP_ConnectionResultCode.RESULT_SIGN_IN_FAILED);
        GooglePlayTask task = GooglePlayService.Connect();
        Wait(task);
        Assert.Equal((false, "Connection to Cloud Save service failed: RESULT_SIGN_IN_FAILED"), (task.Success, task.Error));
        // The failed attempt leaves nothing connecting and does not raise Connected, so the count
        // stays at 2.
        Assert.False(GooglePlayService.IsConnected || GooglePlayService.IsConnecting || connected != 2);
    }

    [Fact]
    public void CloudStorageKeepsGemsAndUnlocksUploadsAfterItsIntervalAndEmptiesOnADisconnectOrACorruptSnapshot()
    {
        // The cloud snapshot is uploaded no sooner than 5 seconds, which the 4 s and 1.5 s runs
        // below bracket.
        Services("m_cloudStorageUploadInterval", 5f);
        // The single cloud snapshot lives under CloudStorage.SAVE_ID in the persistent data
        // folder.
        string snapshot = Path.Combine(m_dir, "GooglePlaySavedGames", CloudStorage.SAVE_ID, "data");
        Connect();
        Buy("gems10");
        Assert.Equal(10, CurrencyService.Gems);
        // Disconnecting before any snapshot was uploaded means the reconnect reads no gems, so the
        // 10 bought gems are gone.
        GooglePlayService.Disconnect();
        Connect();
        Assert.Equal(0, CurrencyService.Gems);

        Buy("gems10");
        Buy("ranger");
        // After 4 s, still under the 5 s interval, there is no snapshot file yet.
        Host.Run(4f);
        Assert.False(File.Exists(snapshot));
        // 1.5 s more, 5.5 s in total, passes the interval, and the snapshot is written.
        Host.Run(1.5f);
        Assert.True(File.Exists(snapshot));
        GooglePlayService.Disconnect();
        // A disconnect empties the gem count in memory; reconnecting restores it from the
        // snapshot.
        Assert.Equal(0, CurrencyService.Gems);
        Connect();
        Assert.True(CurrencyService.Gems == 10 && SaveSystem.CloudStorage.GetBool("Player.Ranger"));

        // Three arbitrary bytes replace the snapshot, and the reconnect then starts with no gems
        // and no ranger.
        File.WriteAllBytes(snapshot, new byte[] { 1, 2, 3 });
        GooglePlayService.Disconnect();
        Connect();
        Assert.False(CurrencyService.Gems != 0 || SaveSystem.CloudStorage.GetBool("Player.Ranger"));
    }

    [Fact]
    public void SaveSyncListsUploadsDownloadsAndDeletesSavesAskingBeforeOverwritingANewerCopy()
    {
        // Builds the player's world, whose SaveSystem Services then reuses.
        ItemTests.Player();
        Services();
        Connect();
        foreach (string title in new[] { "Camp", "Bridge" })
        {
            SaveSystem.SaveGame(title);
            // The pause between saves gives the two saves different times.
            Host.Run(0.2f);
        }
        UISaveSyncMenu sync = null;
        UIDialogBox box = null;
        Host.Load(() =>
        {
            var stack = new GameObject("Menus").AddComponent<MenuStateMachine>();
            box = State<UIDialogBox>(stack);
            var local = new GameObject("Local").transform;
            var cloud = new GameObject("Cloud").transform;
            sync = State<UISaveSyncMenu>(stack, "m_dialogBox", box, "m_loadingDialogBox", State<UILoadingDialogBox>(stack), "m_localSaveEntryRoot", local,
                "m_cloudSaveEntryRoot", cloud, "m_saveEntryTemplate", ItemTests.Wire(new GameObject("Entry").AddComponent<UISyncSaveGameEntry>()).gameObject);
        });
        Host.Step();
        sync.GetComponentInParent<MenuStateMachine>().PushState("UISaveSyncMenu");
        // entries lists the save entries under one of the two roots; titles sorts and joins their
        // titles, so the checks do not depend on list order.
        Func<string, UISyncSaveGameEntry[]> entries = root => Host.Get<Transform>(sync, root).GetComponentsInChildren<UISyncSaveGameEntry>();
        Func<string, string> titles = root => string.Join(",", entries(root).Select(e => e.SaveGame.Title).OrderBy(t => t));
        // act selects an entry by clicking it, runs the menu action, accepts any confirmation
        // dialog, then runs 0.5 s for the asynchronous work to finish.
        Action<string, string, Action> act = (root, title, action) =>
        {
            Host.Click(entries(root).First(e => e.SaveGame.Title == title).gameObject);
            action();
            if (box.IsOpen) Press(box, "m_acceptButton");
            Host.Run(0.5f);
        };
        // The local list is filled asynchronously after the menu is pushed.
        Assert.True(Host.RunUntil(() => titles("m_localSaveEntryRoot") == "Bridge,Camp", 5f));
        Assert.Equal("", titles("m_cloudSaveEntryRoot"));

        // an upload takes the save with its screenshot; over a copy another device wrote meanwhile, the newer one is kept
        SaveGame camp = entries("m_localSaveEntryRoot").First(e => e.SaveGame.Title == "Camp").SaveGame as SaveGame;
        act("m_localSaveEntryRoot", "Camp", sync.UploadSave);
        Assert.Equal("Camp", titles("m_cloudSaveEntryRoot"));
        // Each uploaded save has a cloud folder named by its UniqueID, holding data and cover.png.
        string folder = Path.Combine(m_dir, "GooglePlaySavedGames", camp.UniqueID);
        Assert.True(File.Exists(Path.Combine(folder, "cover.png")));
        // A second manager writes a one-byte snapshot under the same id, as another device would.
        var otherDevice = GooglePlayPlugin.Create<GooglePlaySavedGamesManager>();
        otherDevice.Save(camp.UniqueID, new GP_Snapshot { bytes = new byte[] { 1 }, meta = new GP_SnapshotMeta { Description = "Camp" } });
        act("m_localSaveEntryRoot", "Camp", sync.UploadSave);
        // After the second upload (with any dialog accepted), the cloud data matches the local
        // save file byte for byte.
        Assert.Equal(File.ReadAllBytes(camp.SavePath), File.ReadAllBytes(Path.Combine(folder, "data")));

        // deleted on the device, it comes back from the cloud into the profile's folder
        act("m_localSaveEntryRoot", "Camp", sync.DeleteCloudSave);
        Assert.Equal("Bridge", titles("m_localSaveEntryRoot"));
        act("m_cloudSaveEntryRoot", "Camp", sync.DownloadSave);
        Assert.Equal("Bridge,Camp", titles("m_localSaveEntryRoot"));
        // The downloaded file goes to the current profile's manual-save path under the same
        // UniqueID.
        Assert.True(File.Exists(SaveSystemUtils.GetSavePath(SaveSystem.SaveGameManager.CurrentProfile, SaveGameType.ManualSave, camp.UniqueID)));

        // a newer copy on the device is overwritten only if the player agrees
        SaveSystem.SaveGame(SaveSystem.SaveGameManager.GetSaveGame(camp.UniqueID), "Camp at dusk");
        Host.Run(0.2f);
        Host.Click(entries("m_cloudSaveEntryRoot")[0].gameObject);
        // Called directly instead of through act, so the warning stays open and can be declined.
        sync.DownloadSave();
        Assert.StartsWith("A newer version of this save file exists on the device", Text(box, "m_content"));
        Press(box, "m_declineButton");
        Host.Run(0.5f);
        // Declining keeps the newer local copy and its new title.
        Assert.Equal("Bridge,Camp at dusk", titles("m_localSaveEntryRoot"));
        act("m_cloudSaveEntryRoot", "Camp", sync.DeleteCloudSave);
        // Deleting from the cloud removes the save's folder and empties the cloud list.
        Assert.False(Directory.Exists(folder) || entries("m_cloudSaveEntryRoot").Length > 0);

        // a disconnect empties the lists, turns the cloud buttons off and tells it
        GooglePlayService.Disconnect();
        // Disconnecting also opens a dialog that tells the player.
        Assert.Equal("You have been disconnected from the cloud save service!", Text(box, "m_content"));
        Assert.False(Host.Get<Button>(sync, "m_uploadAllButton").interactable || entries("m_localSaveEntryRoot").Length > 0);
    }

    [Fact]
    public void TheStoreConsumesLeftoverPacksRefusesUnpaidPurchasesAndGivesWhatATestPaidFor()
    {
        ItemTests.Player();
        Services();
        var classes = PlayerController.GetInstance().GetComponent<PlayerClassManager>();
        // Both are marked paid before connecting, so each one is waiting in the inventory when
        // billing starts.
        AndroidInAppPurchaseManager.SetPurchased("mage");
        AndroidInAppPurchaseManager.SetPurchased("gems50");
        Connect();
        // The leftover gem pack is consumed on connect, but the mage class stays owned and
        // playable.
        Assert.False(Owned("gems50"));
        Assert.True(classes.ChangeClass(PlayerClassType.Mage));

        // the unpaid store refuses with its message and nothing changes
        GooglePlayTask task = GooglePlayService.Billing.PurchaseProduct("ranger");
        Wait(task);
        Assert.Equal((false, "The purchase was not paid"), (task.Success, task.Error));
        Assert.False(classes.ChangeClass(PlayerClassType.Ranger) || SaveSystem.CloudStorage.GetBool("Player.Ranger") || Owned("ranger"));

        // what the test paid for: the class is unlocked, the pack is consumed and its gems credited
        Buy("ranger");
        Buy("gems100");
        Assert.True(classes.ChangeClass(PlayerClassType.Ranger) && SaveSystem.CloudStorage.GetBool("Player.Ranger"));
        // Exactly 100 gems: one 100-gem pack, credited once and then consumed.
        Assert.Equal(100, CurrencyService.Gems);
        Assert.False(Owned("gems100"));

        // resetting the purchases consumes everything owned
        Wait(GooglePlayService.Billing.ClearInventory());
        Assert.False(Owned("ranger") || Owned("mage"));
    }

    [Fact]
    public void AClassBoughtWhileNoPlayerExistsIsPlayableOnTheNextLevelsPlayerAndOneNeverBoughtStaysLocked()
    {
        Services();
        Connect();
        // Bought before any PlayerClassManager exists; the one created in the next load still sees
        // the class as owned.
        Buy("ranger");
        PlayerClassManager classes = null;
        Host.Load(() => classes = new GameObject("Player").AddComponent<PlayerClassManager>());
        Assert.True(classes.ChangeClass(PlayerClassType.Ranger));
        // The mage is never marked paid in this test, so it stays locked.
        Assert.False(classes.ChangeClass(PlayerClassType.Mage));
    }

    [Fact]
    public void TheGemShopOffersItsTierWithinTheLevelWindowAndSellsForGoldOrGemsAndGemsTurnIntoGold()
    {
        ItemTests.Player();
        // Allows a single autosave, which closing the shop then writes at index 0.
        Services("m_maxAutoSaves", 1);
        Connect();
        Buy("gems10");
        var player = PlayerController.GetInstance();
        // Usable item 6, the map, is already owned, so the shop leaves it out.
        player.Inventory.AddUsableItem(6, 1);
        // Usable 0, the potion, is sold at 4 gems; this changes the shared ItemDatabase entry.
        ItemDatabase.GetUsable(0).onlinePriceType = ItemPriceType.Gems;
        ItemDatabase.GetUsable(0).gemPrice = 4;
        // ItemTier is a private nested type, so the List<ItemTier> for m_itemTiers is built
        // through reflection.
        Type tierType = typeof(GemShop).GetNestedType("ItemTier", BindingFlags.NonPublic);
        var tiers = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(tierType));
        // The first tier holds two potions, the map, and equipables 1 (the sword) and 2 (the
        // crown). The second tier holds only usable 3.
        foreach (ItemStack[] stock in new[] {
            new[] { new ItemStack { id = 0, stackSize = 2 }, new ItemStack { id = 6, stackSize = 1 }, new ItemStack { itemType = ItemType.Equipable, id = 1 },
                new ItemStack { itemType = ItemType.Equipable, id = 2 } },
            new[] { new ItemStack { id = 3, stackSize = 1 } } })
            tiers.Add(ItemTests.Set(Activator.CreateInstance(tierType), "items", stock));
        UIGemShopScreen screen = null;
        UIGoldExchangeScreen exchange = null;
        UIDialogBox box = null;
        Host.Load(() =>
        {
            // Level range 2; the shop sits under the player, which reaches it through GemItemShop.
            ItemTests.Add<GemShop>(new GameObject("GemShop"), "m_levelRange", 2, "m_itemTiers", tiers).transform.SetParent(player.transform);
            var stack = new GameObject("Menus").AddComponent<MenuStateMachine>();
            box = State<UIDialogBox>(stack);
            exchange = State<UIGoldExchangeScreen>(stack, "m_dialogBox", box);
            screen = State<UIGemShopScreen>(stack, "m_dialogBox", box, "m_numberOfSlots", 4,
                "m_itemSlotTemplate", ItemTests.Wire(new GameObject("Slot").AddComponent<UIGemShopSlot>()).gameObject);
        });
        Host.Step();

        // the first tier, less the map already owned and the crown beyond the player's level
        screen.Open();
        var slots = Host.Get<UIGemShopSlot[]>(screen, "m_slots");
        // Potion 0 and sword 1 are shown; the map is owned and the crown is beyond the player's
        // level, so the third slot is empty (-1).
        Assert.Equal(new[] { 0, 1, -1 }, slots.Take(3).Select(s => s.ContentID));
        Assert.Equal(2, player.GemItemShop.Items.Count);

        // two potions for 4 gems each, then the sword is refused until the player has its 100 gold
        for (int i = 0; i < 2; i++)
        {
            // A pointer-down with no event data selects the slot for MakeTransaction.
            slots[0].OnPointerDown(null);
            screen.MakeTransaction();
        }
        // 10 − 2×4 = 2 gems left and 2 potions gained; with the potion stack sold out, slot 0
        // moves on to the sword.
        Assert.Equal((2, 2, 1), (CurrencyService.Gems, player.Inventory.GetNumberOfItems(ItemType.Usable, 0), slots[0].ContentID));
        slots[0].OnPointerDown(null);
        screen.MakeTransaction();
        Assert.Equal("You don't have enough gold to buy this item.", Text(box, "m_content"));
        Press(box, "m_okButton");
        player.Inventory.AddGold(100);
        // The sword is still selected, so with 100 gold the same transaction buys it and leaves 0
        // gold.
        screen.MakeTransaction();
        Assert.Equal((0, 1), (player.Inventory.Gold, player.Inventory.GetNumberOfItems(ItemType.Equipable, 1)));

        // closing saves the game; at level 3 the crown is offered
        screen.Close();
        Host.Run(0.2f);
        // Closing the shop writes an autosave.
        Assert.Equal(SaveGameType.AutoSave, SaveSystem.SaveGameManager.GetSaveGame(0).Type);
        // At level 3 the crown falls within the window; with the potions and the sword gone, it
        // takes slot 0.
        player.Character.Restore(3, 0);
        screen.Open();
        Assert.Equal(2, slots[0].ContentID);
        screen.Close();

        // 2 gems give 5 gold; without gems the exchange is refused
        screen.GetComponentInParent<MenuStateMachine>().PushState("UIGoldExchangeScreen");
        // The 2 remaining gems × 2.5 = 5 gold, leaving 0 gems.
        exchange.ExchangeGems(2);
        Assert.Equal((5, 0, "5"), (player.Inventory.Gold, CurrencyService.Gems, Text(exchange, "m_goldLabel")));
        // With no gems left, even a 1-gem exchange is refused.
        exchange.ExchangeGems(1);
        Assert.Equal("You don't have enough gems to exchange for gold!", Text(box, "m_content"));
    }
}
