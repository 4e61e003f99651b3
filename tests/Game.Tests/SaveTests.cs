/*
 * Runs the save system end to end: each booted test changes world, player, dialogue or settings
 * state, saves, disturbs that state, then reloads or rescans and checks what came back. The
 * constructor points the host's persistent data path at a fresh temporary folder and resets the
 * Dialogue System's data. Dispose deletes that folder, so no test sees another's profiles or
 * saves. Boot builds the prefabs and scenes, loads World and steps once, so the static SaveSystem
 * exists before any test calls it. The last two tests drive the serializers and player state
 * directly, without booting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Beldavik.Saving;
using Beldavik.SceneManagement;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveTests : SceneTest
{
    /// <summary>
    /// A new GUID in "N" form (32 hex digits, no dashes) gives each test instance its own folder;
    /// xUnit builds one instance per test.
    /// </summary>
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "beldavik-saves-" + Guid.NewGuid().ToString("N"));

    public SaveTests()
    {
        Host.ThrowExceptions = true;
        Host.SetPersistentDataPath(m_dir);
        // Clears Dialogue System variables such as BridgeRepaired, so a value set in one test
        // cannot leak into the next.
        PersistentDataManager.Reset(DatabaseResetOptions.KeepAllLoaded);
    }

    public override void Dispose()
    {
        Host.ThrowExceptions = false;
        base.Dispose();
        // Recursive, so every profile folder, save, screenshot and settings file beneath the
        // temporary root goes with it.
        Directory.Delete(m_dir, true);
    }

    /// <summary>A lever that saves itself, as a locked door does.</summary>
    class Lever : MonoBehaviour, ISavableComponent
    {
        public bool locked;
        /// <summary>
        /// Reuses the locked-door save data type and records the pass it was asked for; Load casts
        /// back, so storage of any other type throws.
        /// </summary>
        public ComponentStorage Save(SavePass pass) { return new LockedDoorSaveData { savePass = pass, isLocked = locked }; }
        public void Load(ComponentStorage data) { locked = ((LockedDoorSaveData)data).isLocked; }
    }

    /// <summary>
    /// Set by Boot and used again by the loading test to spawn a runtime object that the save must
    /// re-create.
    /// </summary>
    GameObject m_bag;

    /// <summary>The boot scene's save system and scene manager (with its loader and loading screen), then the
    /// world: a scene collector listing a crate with a lever and a barrel, the player and the snapshot camera.</summary>
    void Boot()
    {
        // The collector's resource id "bag" matches the id given the same prefab in the global
        // resource collection below.
        m_bag = Host.Prefab("LootBag", go => Add<RuntimeDataCollector>(go, "m_resourceID", "bag"));
        var resources = ScriptableObject.CreateInstance<ResourceCollection>();
        // Resource is a non-public nested type, so the list is built by reflection as a List of
        // that exact type and filled through IList; the reflected assignment to m_resources needs
        // the matching generic type.
        Type resourceType = typeof(ResourceCollection).GetNestedType("Resource", BindingFlags.NonPublic);
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(resourceType));
        object bag = Activator.CreateInstance(resourceType);
        Host.Set(bag, "asset", m_bag);
        Host.Set(bag, "id", "bag");
        list.Add(bag);
        Host.Set(resources, "m_resources", list);

        // A Text plus a child Image named "Bar", which the loader's m_loadingBarPath names.
        var screen = Host.Prefab("LoadingScreen", go =>
        {
            go.AddComponent<Text>();
            new GameObject("Bar").AddComponent<Image>().transform.SetParent(go.transform);
        });
        var loader = Host.Prefab("SceneLoader", go => Add<SceneLoader>(go, "m_loadingScreenPrefab", screen, "m_loadingScreenScene", "Loading",
            "m_loadingBarPath", "Bar", "loadingTips", ScriptableObject.CreateInstance<SceneLoaderTips>(), "m_turnOffDelay", 0.1f));
        // Registered empty, as the scene named by the loader's m_loadingScreenScene.
        Host.RegisterScene("Loading", () => { });
        Host.RegisterScene("World", () =>
        {
            var crate = Add<GameObjectSerializer>(new GameObject("Crate"), "m_id", "crate");
            crate.gameObject.AddComponent<Lever>();
            var barrel = Add<GameObjectSerializer>(new GameObject("Barrel"), "m_id", "barrel");
            // the scene's own resources come first; the bag is only among the global ones
            Add<SceneDataCollector>(new GameObject("Collector"), "m_id", "World", "m_serializers", new List<GameObjectSerializer> { crate, barrel },
                "m_localResources", ScriptableObject.CreateInstance<ResourceCollection>());
            // The player object carries both the character, with fresh stats, and its controller.
            Add<PlayerCharacter>(new GameObject("Player"), "m_stats", new CharacterStats()).gameObject.AddComponent<PlayerController>();
            var snapshot = new GameObject("Snapshot");
            // A 64 by 36 snapshot; the first test checks that its png is written beside the save.
            Add<SaveSnapshotCamera>(snapshot, "m_camera", snapshot.AddComponent<Camera>(), "m_screenshotWidth", 64, "m_screenshotHeight", 36);
        });
        Host.Load(() =>
        {
            var boot = new GameObject("Boot");
            // The caps of two auto saves and one quick save are what the overwrite test counts
            // against.
            Add<SaveSystem>(boot, "m_maxAutoSaves", 2, "m_maxQuickSaves", 1, "m_globalResources", resources);
            Add<Beldavik.SceneManagement.SceneManager>(boot, "m_sceneLoaderPrefab", loader, "m_dontDestroyOnLoad", true);
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("World");
        Host.Step();
        // A default profile is created only when none is current, so every test has a folder to
        // save into.
        if (SaveSystem.SaveGameManager.CurrentProfile == null) SaveSystem.SaveGameManager.CreateDefaultCharacterProfile();
    }

    /// <summary>
    /// Throws NullReferenceException when no object has that name, which is why removed objects are
    /// checked with GameObject.Find directly.
    /// </summary>
    static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

    static void Load(Beldavik.Saving.SaveGame saveGame)
    {
        SaveSystem.LoadGame(saveGame);
        Assert.True(SaveSystem.IsLoadingGame);
        // The load must be pending right after the call and then finish within five seconds of
        // host time, or the assertion fails.
        Assert.True(Host.RunUntil(() => !SaveSystem.IsLoadingGame, 5f));
    }

    [Fact]
    public void SavingWritesTheHeaderUnderTheProfileWithTheScreenshotBeside()
    {
        Boot();
        SaveSystem.SaveGame("At the crossing");
        // Gives the save and its screenshot time to be written before the folder is scanned.
        Host.Run(0.1f);

        SaveSystem.SaveGameManager.ScanForSaveGames();
        Beldavik.Saving.SaveGame saveGame = SaveSystem.SaveGameManager.GetSaveGame(0);
        // The save file sits directly in the current profile's folder.
        Assert.Equal(SaveSystem.SaveGameManager.CurrentProfile.Path, Path.GetDirectoryName(saveGame.SavePath));
        Assert.Equal(("At the crossing", "World", SaveGameType.ManualSave, Beldavik.Saving.SaveGame.VERSION),
            (saveGame.Title, saveGame.SceneName, saveGame.Type, saveGame.Version));
        Assert.True(File.Exists(Path.ChangeExtension(saveGame.SavePath, "png")));
    }

    [Fact]
    public void OverwritingKeepsTheSlotAndAutoAndQuickSavesKeepTheirMaximum()
    {
        Boot();
        SaveSystem.SaveGame("First");
        Host.Run(0.1f);
        Beldavik.Saving.SaveGame first = SaveSystem.SaveGameManager.GetSaveGame(0);
        // Saving over an existing save game changes its title but must keep its unique id and
        // file.
        SaveSystem.SaveGame(first, "Renamed");
        Host.Run(0.1f);
        // Three rounds go past both caps, so the oldest auto and quick saves must be dropped.
        for (int i = 0; i < 3; i++)
        {
            SaveSystem.AutoSave();
            SaveSystem.QuickSave();
            Host.Run(0.1f);
        }

        SaveSystem.SaveGameManager.ScanForSaveGames();
        var types = new List<SaveGameType>();
        for (int i = 0; i < SaveSystem.SaveGameManager.SaveGameCount; i++) types.Add(SaveSystem.SaveGameManager.GetSaveGame(i).Type);
        Assert.Equal(2, types.FindAll(t => t == SaveGameType.AutoSave).Count);
        Assert.Single(types.FindAll(t => t == SaveGameType.QuickSave));
        Assert.Equal("Renamed", SaveSystem.SaveGameManager.GetSaveGame(first.UniqueID).Title);
        // Four files: the renamed manual save, two auto saves and one quick save; the overwrite
        // added none.
        Assert.Equal(4, Directory.GetFiles(SaveSystem.SaveGameManager.CurrentProfile.Path, "*.sav").Length);
    }

    [Fact]
    public void LoadingRestoresTheSceneTheRuntimeObjectsThePlayerAndTheDialogue()
    {
        Boot();
        Find<Transform>("Crate").position = new Vector3(3f, 0f, 1f);
        Find<Lever>("Crate").locked = true;
        // The barrel has a serializer id, so its absence must itself be saved and must hold after
        // loading.
        UnityEngine.Object.Destroy(GameObject.Find("Barrel"));
        SaveSystem.InstantiateRuntimeObject(m_bag, new Vector3(0f, 0f, 5f), Quaternion.identity);
        var player = Find<PlayerCharacter>("Player");
        player.transform.position = new Vector3(7f, 0f, 2f);
        player.GainXP(450);
        DialogueLua.SetVariable("BridgeRepaired", 1);
        // Destroy only takes effect at the end of a frame, so a step is needed before saving.
        Host.Step();
        SaveSystem.SaveGame("Before the bridge");
        Host.Run(0.1f);

        // Both changes come after the save; the load must undo them.
        DialogueLua.SetVariable("BridgeRepaired", 0);
        player.GainXP(1000);
        Load(SaveSystem.SaveGameManager.GetSaveGame(0));

        Near(new Vector3(3f, 0f, 1f), Find<Transform>("Crate").position);
        Assert.True(Find<Lever>("Crate").locked);
        Assert.Null(GameObject.Find("Barrel"));
        Near(new Vector3(0f, 0f, 5f), Find<RuntimeDataCollector>("LootBag(Clone)").transform.position);
        player = Find<PlayerCharacter>("Player");
        Near(new Vector3(7f, 0f, 2f), player.transform.position);
        // 450 XP was gained on a fresh character, so the level must come back as 3 with exactly
        // 450 experience, not the 1450 reached before loading.
        Assert.Equal((3, 450), (player.Level, player.Experience));
        Assert.Equal(1, DialogueLua.GetVariable("BridgeRepaired").AsInt);
        // Once the load completes, the session no longer holds player storage.
        Assert.Null(SaveSystem.Session.playerStorage);
    }

    [Fact]
    public void LoadLastPicksTheNewestAndAMissingOrCorruptFileLeavesACleanSession()
    {
        Boot();
        var player = Find<PlayerCharacter>("Player");
        foreach (int xp in new[] { 100, 400 })
        {
            // Gains just the difference, so the totals are exactly 100 then 400 (100 - 0, then 400
            // - 100).
            player.GainXP(xp - player.Experience);
            SaveSystem.SaveGame("At " + xp);
            Host.Run(0.1f);
        }
        SaveSystem.LoadLastSaveGame();
        Assert.True(Host.RunUntil(() => !SaveSystem.IsLoadingGame, 5f));
        // LoadLastSaveGame picked the later save, the one holding 400.
        Assert.Equal(400, Find<PlayerCharacter>("Player").Experience);

        SaveSystem.SaveGameManager.ScanForSaveGames();
        // After a scan index 0 is taken as the newest save; it is overwritten with three bytes and
        // the older one is deleted.
        Beldavik.Saving.SaveGame newest = SaveSystem.SaveGameManager.GetSaveGame(0), older = SaveSystem.SaveGameManager.GetSaveGame(1);
        File.WriteAllBytes(newest.SavePath, new byte[] { 1, 2, 3 });
        File.Delete(older.SavePath);
        foreach (Beldavik.Saving.SaveGame broken in new[] { newest, older })
        {
            // the session holds the player's passive state: a load that reads nothing must clear it
            Find<PlayerCharacter>("Player").GainXP(50);
            // Stores the 50 XP in the session first, so the check shows the failed load cleared it
            // rather than never having set it.
            SaveSystem.PreserveData();
            Load(broken);
            Assert.Equal(0, Find<PlayerCharacter>("Player").Experience);
        }
    }

    [Fact]
    public void ProfilesAreCreatedFoundByScanningAndDeletedWithTheirSaves()
    {
        Boot();
        SaveGameManager manager = SaveSystem.SaveGameManager;
        SaveSystem.SaveGame("Default's save");
        CharacterProfile hero = manager.CreateNewCharacterProfile("Hero");
        manager.ScanForCharacterProfiles();
        // The Default profile plus Hero.
        Assert.Equal(2, manager.CharacterProfileCount);

        manager.ChangeCharacterProfile(hero.UniqueID);
        Assert.Equal(("Hero", 0), (manager.CurrentProfile.Title, manager.SaveGameCount));
        // The scan's order is not relied on; the Default profile's index is found by title.
        int index = manager.GetCharacterProfile(0).Title == "Default" ? 0 : 1;
        manager.ChangeCharacterProfile(index);
        Assert.Equal(1, manager.SaveGameCount);
        string folder = manager.CurrentProfile.Path;

        // Deleting a profile removes its folder together with the save made in it.
        manager.DeleteCharacterProfile(index);
        Assert.False(Directory.Exists(folder));
        manager.ScanForCharacterProfiles();
        Assert.Equal("Hero", manager.GetCharacterProfile(0).Title);
        Assert.Equal(1, manager.CharacterProfileCount);
    }

    [Fact]
    public void SettingsAreKeptAcrossRunsAndTheTemporaryStateAcrossScenes()
    {
        Boot();
        SaveSystem.GlobalState.Set("ViewDistance", 500f);
        SaveSystem.TempState.Set("DesiredSpawnLocation", 3);
        Assert.True(SaveSystem.SaveGlobalState());
        UnityEngine.SceneManagement.SceneManager.LoadScene("World");
        Host.Step();
        // Temporary state survives a scene load within one run.
        Assert.Equal(3, SaveSystem.TempState.Get<int>("DesiredSpawnLocation"));

        // Resetting the host and booting again stands for a fresh run: global state is read back
        // from disk, temporary state is gone.
        Host.Reset();
        Boot();
        Assert.Equal(500f, SaveSystem.GlobalState.Get<float>("ViewDistance"));
        Assert.False(SaveSystem.TempState.Has("DesiredSpawnLocation"));
    }

    [Fact]
    public void TheStandardFormatKeepsEngineValuesAndRejectsOtherFormatsAndVersions()
    {
        string path = Path.Combine(m_dir, "settings.dat");
        Directory.CreateDirectory(m_dir);
        var storage = new DataStorage();
        // Engine value types; the quaternion is of unit length (0.36 + 0.64 = 1).
        var values = new object[] { new Vector2(1f, 2f), new Vector3(1f, 2f, 3f), new Quaternion(0f, 0.6f, 0f, 0.8f),
            new Color(0.1f, 0.2f, 0.3f, 1f), new Color32(10, 20, 30, 255), new Rect(1f, 2f, 30f, 40f) };
        for (int i = 0; i < values.Length; i++) storage.Set("v" + i, values[i]);
        var standard = new StandardDataSerializer();
        Assert.True(standard.Save(path, storage));
        DataStorage loaded = standard.Load(path);
        // Boxed values are compared through Equals, so each must come back with its exact type and
        // components.
        for (int i = 0; i < values.Length; i++) Assert.Equal(values[i], loaded.Get("v" + i, null));
        var saveGame = new Beldavik.Saving.SaveGame { Title = "Standard", SavePath = Path.Combine(m_dir, "game.sav") };
        var state = new SaveState { playerStorage = new PlayerStorage { position = new Vector3(4f, 5f, 6f) } };
        Assert.True(standard.Save(saveGame, state));
        Assert.Equal("Standard", standard.ScanForSaveGames(new CharacterProfile { Path = m_dir })[0].Title);
        Near(new Vector3(4f, 5f, 6f), standard.Load(saveGame).playerStorage.position);

        // A file written in the protobuf format, or twenty zero bytes, must load as null rather
        // than throw.
        Assert.True(new ProtobufDataSerializer().Save(path, storage));
        Assert.Null(standard.Load(path));
        File.WriteAllBytes(path, new byte[20]);
        Assert.Null(standard.Load(path));

        // A file holding a type that no save holds is refused by both formats.
        storage.Set("note", new System.Text.StringBuilder("edited"));
        // Saving succeeds in both formats; only loading refuses the unexpected type.
        Assert.True(standard.Save(path, storage));
        Assert.Null(standard.Load(path));
        Assert.True(new ProtobufDataSerializer().Save(path, storage));
        Assert.Null(new ProtobufDataSerializer().Load(path));
    }

    [Fact]
    public void ThePlayersClassInventoryEquipmentSkillsAndBuffsComeBackFromASave()
    {
        PlayerController player = ItemTests.Player(SkillTests.Learnable(0, true, 0));
        var classes = player.GetComponent<PlayerClassManager>();
        classes.UnlockPlayerClass(PlayerClassType.Ranger);
        classes.ChangeClass(PlayerClassType.Ranger);
        player.Inventory.AddUsableItem(0, 3);
        player.Inventory.AddGold(42);
        player.Inventory.EquipItem(PlayerClassType.Warrior, PlayerEquipSlotType.Weapon, 1);
        // Only this buff is marked savable; the armor buff below is not.
        classes.Warrior.AddBuff(new PowerBuff { AttackPower = 5, CanBeSaved = true, Duration = 100f });
        classes.Warrior.AddBuff(new PowerBuff { Armor = 3 });
        classes.Warrior.Health = 70;
        var state = new SaveState();
        // Collects the player's active-pass state into a save state, which is then written in the
        // protobuf format.
        player.Collect(state, SavePass.Active);
        var saveGame = new Beldavik.Saving.SaveGame { SavePath = Path.Combine(m_dir, "player.sav") };
        Directory.CreateDirectory(m_dir);
        Assert.True(new ProtobufDataSerializer().Save(saveGame, state));

        // an older save, without the unlocks, leaves the ranger locked
        SaveState older = new ProtobufDataSerializer().Load(saveGame);
        // Clearing the class manager data mimics a save made before unlocks were stored.
        older.playerStorage.playerClassManagerSaveData = null;
        Host.Reset();
        player = ItemTests.Player(SkillTests.Learnable(0, false, 0));
        player.Restore(older);
        // With no unlock data the ranger stays locked, so the player stays a warrior.
        Assert.Equal(PlayerClassType.Warrior, player.GetComponent<PlayerClassManager>().CurrentClass.Type);

        // the save gives back the bought class it was playing
        Host.Reset();
        player = ItemTests.Player(SkillTests.Learnable(0, false, 0));
        classes = player.GetComponent<PlayerClassManager>();
        player.Restore(new ProtobufDataSerializer().Load(saveGame));
        Assert.Equal((PlayerClassType.Ranger, 42, 3), (classes.CurrentClass.Type, player.Inventory.Gold, player.Inventory.GetNumberOfItems(ItemType.Usable, 0)));
        // Attack 15 is the base plus the restored +5 buff; armor 0 shows the unsaved +3 buff did
        // not return; health comes back as 70.
        Assert.Equal((1, 15, 0, 70), (classes.Warrior.GetEquippedItem(PlayerEquipSlotType.Weapon).id, classes.Warrior.Stats.AttackPower,
            classes.Warrior.Stats.Armor, classes.Warrior.Health));
        Assert.Equal((0, 0), (classes.Warrior.skills[0].ID, classes.Warrior.skills[0].CurrentRankIndex));
        // the health potion, item 0, stays in its slot
        Assert.Equal(0, classes.Warrior.primaryUsable.id);
    }
}
