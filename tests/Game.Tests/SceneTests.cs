/*
 * Scene-level tests that drive the game's loading, travel and spawning systems through Host, a
 * test harness that registers scenes as builder callbacks, steps frames, runs until a condition
 * holds and reads or writes private fields by name. Most tests first call Boot, which puts a save
 * system and a scene manager holding a loader prefab into a loaded scene and marks them to survive
 * later loads. The tests then load Level, Menu or other registered scenes and check what each
 * system leaves behind. The constructor points persistent data at a fresh temp folder and makes
 * Host rethrow component exceptions, and Dispose undoes both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Beldavik;
using Beldavik.Saving;
using Beldavik.SceneManagement;
using Beldavik.Tests;
using Beldavik.UI;
using RAIN.Entities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using SceneManager = Beldavik.SceneManagement.SceneManager;

public class SceneTests : SceneTest
{
    /// <summary>
    /// A GUID in "N" format (32 hex digits, no dashes) gives every test instance its own save
    /// folder under the temp path, so one test's saved data is not seen by another.
    /// </summary>
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "beldavik-scenes-" + Guid.NewGuid().ToString("N"));

    public SceneTests()
    {
        Host.ThrowExceptions = true;
        Host.SetPersistentDataPath(m_dir);
    }

    public override void Dispose()
    {
        Host.ThrowExceptions = false;
        base.Dispose();
        // The folder is deleted recursively, and only if something created it; a test that saved
        // nothing has no folder to remove.
        if (Directory.Exists(m_dir)) Directory.Delete(m_dir, true);
    }

    /// <summary>
    /// Counts the OnLevelWillBeUnloaded messages its GameObject receives. The first test puts it on
    /// the boot object to check that an asynchronous load announces itself.
    /// </summary>
    class Leaving : MonoBehaviour
    {
        public int notices;
        void OnLevelWillBeUnloaded() { notices++; }
    }

    /// <summary>The boot object (save system, scene manager with its loader and loading screen, kept across loads);
    /// "Level" holds the player with its HUD and entity, "Menu" is the loader's fallback.</summary>
    static GameObject Boot(float settle = 1f)
    {
        var tips = ScriptableObject.CreateInstance<SceneLoaderTips>();
        // A single tip, so whichever tip the loader picks, the loading screen's text is known.
        Host.Set(tips, "m_tips", new[] { "Rest at the inn" });
        // The screen prefab keeps its Text on the root and its Image on a child named Bar, which
        // the loader reaches through m_loadingBarPath "Bar".
        var screen = Host.Prefab("LoadingScreen", go =>
        {
            go.AddComponent<Text>();
            new GameObject("Bar").AddComponent<Image>().transform.SetParent(go.transform);
        });
        // settle becomes the loader's m_turnOffDelay. Tests that don't look at the settling phase
        // pass 0.1 so that their loads finish well inside the RunUntil limits. Menu is named as
        // the fallback scene, which the failed-load test relies on.
        var loader = Host.Prefab("SceneLoader", go => Add<SceneLoader>(go, "m_loadingScreenPrefab", screen, "m_loadingScreenScene", "Loading",
            "m_loadingBarPath", "Bar", "m_fallbackScene", "Menu", "loadingTips", tips, "m_turnOffDelay", settle));
        Host.RegisterScene("Loading", () => { });
        Host.RegisterScene("Menu", () => { });
        // Level builds a tagged player with a collider, a character, a controller whose m_ui is
        // the HUD object, and a child entity rig. The first test reads these back through
        // PlayerController.
        Host.RegisterScene("Level", () =>
        {
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<BoxCollider>();
            Add<PlayerCharacter>(player, "m_stats", new CharacterStats());
            Add<PlayerController>(player, "m_ui", new GameObject("HUD"));
            new GameObject("Entity").AddComponent<EntityRig>().transform.SetParent(player.transform);
        });
        GameObject boot = null;
        // The boot object is built inside Host.Load so it belongs to a loaded scene. With
        // m_dontDestroyOnLoad set, the returned object and its scene manager survive the tests'
        // later loads.
        Host.Load(() =>
        {
            boot = new GameObject("Boot");
            Add<SaveSystem>(boot);
            Add<SceneManager>(boot, "m_sceneLoaderPrefab", loader, "m_dontDestroyOnLoad", true);
        });
        return boot;
    }

    [Fact]
    public void LoadingShowsATipAndProgressThenHidesTheHUDAndAIWhileTheLevelSettles()
    {
        var leaving = Boot().AddComponent<Leaving>();
        // The unload notice arrives during this call, before any frame is stepped, so the count is
        // already 1 on the next line.
        ILoadingOperation op = SceneManager.LoadSceneAsync("Level");
        Assert.Equal(1, leaving.notices);
        GameObject screen = GameObject.Find("LoadingScreen(Clone)");
        Assert.Equal("Rest at the inn", screen.GetComponent<Text>().text);
        Image bar = screen.GetComponentInChildren<Image>();
        float progress = 0f;

        // Each frame until the level's controller exists (at most 2 s), this keeps the highest
        // fill the bar reached, so the check below doesn't rest on the bar's value at a single
        // frame.
        Assert.True(Host.RunUntil(() => { progress = Mathf.Max(progress, bar.fillAmount); return PlayerController.Exists; }, 2f));
        Host.Step();
        PlayerController player = PlayerController.GetInstance();
        GameObject hud = Host.Get<GameObject>(player, "m_ui");
        RAINEntity entity = player.GetComponentInChildren<EntityRig>().Entity;
        // The level is in, but the loader's 1 s turn-off delay is still running. The operation
        // reports running, and the player, its HUD and its AI entity stay off until the delay
        // ends.
        Assert.True(progress >= 0.5f && op.IsRunning);
        Assert.False(player.IsControllable || hud.activeSelf || entity.IsActive);

        Assert.True(Host.RunUntil(() => !op.IsRunning, 2f));
        // Once the delay ends, all three are switched back on. screen == null uses Unity's
        // overloaded equality, which is true for a destroyed object, so this checks that the
        // loading screen was destroyed.
        Assert.True(op.Success && player.IsControllable && hud.activeSelf && entity.IsActive);
        Assert.True(screen == null);
    }

    [Fact]
    public void LoadSceneGoesStraightAndAFailedLoadFallsBack()
    {
        Boot();
        // LoadScene takes effect after one step and makes no loading screen.
        SceneManager.LoadScene("Level");
        Host.Step();
        Assert.Equal("Level", SceneManager.ActiveSceneName);
        Assert.Null(GameObject.Find("LoadingScreen(Clone)"));

        // Missing was never registered. The operation ends without success, and a step later the
        // loader has switched to its fallback, Menu.
        ILoadingOperation op = SceneManager.LoadSceneAsync("Missing");
        Assert.True(Host.RunUntil(() => !op.IsRunning, 2f));
        Host.Step();
        Assert.False(op.Success);
        Assert.Equal("Menu", SceneManager.ActiveSceneName);
    }

    [Fact]
    public void ATriggerUnlocksItsPointAndTravelLoadsItsSceneWhereNoAreaOrSceneForbidsIt()
    {
        // Point 7 sends the player to the Pier in the Harbour scene. Harbour itself carries a
        // DisableFastTravelInScene component, which is checked at the end.
        var point = new FastTravelPoint();
        Host.Set(point, "m_id", 7);
        Host.Set(point, "m_sceneName", "Harbour");
        Host.Set(point, "m_spawnLocation", "Pier");
        var database = ScriptableObject.CreateInstance<FastTravelDatabaseAsset>();
        database.fastTravelPoints = new List<FastTravelPoint> { point };
        Host.RegisterScene("Harbour", () => new GameObject("Rules").AddComponent<DisableFastTravelInScene>());
        Boot(0.1f);
        SceneManager.LoadScene("Level");
        Host.Step();
        // These are loaded after Level so that the player exists: a waystone trigger for point 7
        // at the origin and a no-travel Crypt area at x = 20. Both are default 1 m box triggers,
        // so x = −20 lies outside both.
        Host.Load(() =>
        {
            Add<FastTravelDatabase>(new GameObject("FastTravel"), "m_database", database);
            Add<FastTravelTrigger>(new GameObject("Waystone"), "m_fastTravelPointID", 7).gameObject.AddComponent<BoxCollider>().isTrigger = true;
            var area = new GameObject("Crypt").AddComponent<DisableFastTravelInArea>();
            area.transform.position = new Vector3(20f, 0f, 0f);
            area.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        });
        Transform player = PlayerController.GetGameObject().transform;
        player.position = new Vector3(-20f, 0f, 0f);
        Host.Step();
        // Away from the waystone's trigger the point has not been unlocked yet, so travel is
        // refused.
        Assert.False(PlayerController.FastTravel(point));

        player.position = Vector3.zero;
        Host.Step();
        // Standing in the waystone unlocked point 7, and the database's save data now lists it.
        var state = new SaveState();
        FastTravelDatabase.Save(state);
        Assert.Equal(new[] { 7 }, state.fastTravelSaveData.unlockedFastTravelPoints);
        player.position = new Vector3(20f, 0f, 0f);
        Host.Step();
        // Inside the Crypt area the unlocked point is still refused.
        Assert.False(PlayerController.FastTravel(point));

        player.position = new Vector3(-20f, 0f, 0f);
        Host.Step();
        // Outside both volumes travel starts: Harbour loads and the point's spawn location waits
        // in TempState for a spawner. Harbour's rule component then turns fast travel off there.
        Assert.True(PlayerController.FastTravel(point));
        Assert.True(Host.RunUntil(() => SceneManager.ActiveSceneName == "Harbour", 2f));
        Assert.Equal("Pier", SaveSystem.TempState.Get<string>("DesiredSpawnLocation"));
        Assert.False(PlayerController.AllowFastTravel);
    }

    [Fact]
    public void TheSpawnerPutsTheExistingOrANewPlayerAtTheNamedLocationOrAtItsOwnPlace()
    {
        Boot();
        // Both are assigned inside the Host.Load below, before the spawner lambda is first called,
        // so the lambda sees their loaded values.
        SpawnCollection collection = null;
        Transform pier = null;
        var prefab = Host.Prefab("Player", go => go.AddComponent<PlayerController>());
        // Each call loads a fresh spawner at the given place. Its m_spawnLocation "Gate" names no
        // child of the collection.
        Func<Vector3, PlayerSpawner> spawner = place =>
        {
            PlayerSpawner result = null;
            Host.Load(() =>
            {
                result = Add<PlayerSpawner>(new GameObject("Spawner"), "m_playerPrefab", prefab, "m_spawnCollection", collection, "m_spawnLocation", "Gate");
                result.transform.position = place;
            });
            return result;
        };
        // The collection's child Pier is the named location, at (4, 0, 9) and turned 90° about y.
        Host.Load(() =>
        {
            collection = new GameObject("Spawns").AddComponent<SpawnCollection>();
            pier = new GameObject("Pier").transform;
            pier.SetParent(collection.transform);
            pier.position = new Vector3(4f, 0f, 9f);
            pier.rotation = Quaternion.Euler(0f, 90f, 0f);
        });

        // No player exists yet, so the spawner instantiates its prefab (hence the "(Clone)" name).
        // It puts the player on Pier's position and rotation and removes the request from
        // TempState.
        SaveSystem.TempState.Set("DesiredSpawnLocation", "Pier");
        spawner(Vector3.zero);
        GameObject player = PlayerController.GetGameObject();
        Assert.Equal("Player(Clone)", player.name);
        Near(pier.position, player.transform.position);
        Assert.Equal(pier.rotation, player.transform.rotation);
        Assert.False(SaveSystem.TempState.Has("DesiredSpawnLocation"));

        // With no request left, the second spawner moves the same player to its own position
        // instead of making another.
        spawner(new Vector3(-7f, 0f, 2f));
        Assert.Same(player, PlayerController.GetGameObject());
        Near(new Vector3(-7f, 0f, 2f), player.transform.position);
    }

    [Fact]
    public void AStreamedScenesMarkerGivesThePlayersPlaceOnItsMapLessTheWorldMove()
    {
        Transform player = null, terrain = null;
        Host.Load(() =>
        {
            Add<StreamingMapMarker>(new GameObject("Marker"), "m_positionOnLocalMap", new Vector2(100f, 40f), "m_pixelsPerMeter", 2f)
                .transform.position = new Vector3(10f, 0f, 10f);
            player = new GameObject("Player").AddComponent<PlayerController>().transform;
            terrain = new GameObject("Terrain").transform;
            Add<WorldMover>(new GameObject("Streamer"), "player", player, "moveDistance", 50f, "streamedWorld", new[] { terrain });
        });

        // the player walks 60 m out; the mover shifts it and the world back, and the marker still reads it there.
        player.position = new Vector3(60f, 5f, 20f);
        // One step lets the mover act. The player stood more than moveDistance (50 m) out, so the
        // player and the terrain are both moved by −(60, 0, 20), and the 5 m height is kept.
        Host.Step();
        Near(new Vector3(0f, 5f, 0f), player.position);
        Near(new Vector3(-60f, 0f, -20f), terrain.position);
        // FindMarker returns the marker loaded here. Its reading is scaled at 2 map pixels per
        // metre around (100, 40), and it takes the world's shift into account instead of using the
        // player's shifted position.
        Assert.Equal(new Vector2(200f, -20f), MapSceneMarker.FindMarker().LocalPlayerPosition);
    }

    [Fact]
    public void TheTestMenuListsNumberedTestsQuitsAndLoadsThePressedOneAndEscapeGoesBackToIt()
    {
        Boot(0.1f);
        // Ten tests, T1 to T10; only the tenth opens Level, and the rest open Menu.
        TestSelectScreen.Test[] tests = Enumerable.Range(1, 10).Select(i => new TestSelectScreen.Test { name = "T" + i, scene = i == 10 ? "Level" : "Menu" }).ToArray();
        Host.Load(() => Add<TestSelectScreen>(new GameObject("Tests"), "m_tests", tests));

        Host.OnGUI();
        // Each label is the test's 1-based number padded to two digits, a dash and its name. Quit
        // follows the ten tests, at index 10.
        Assert.Equal(new[] { "01-T1", "10-T10", "Quit" }, new[] { Host.GUIButtons[0], Host.GUIButtons[9], Host.GUIButtons[10] });
        // Quit only records a quit request in the host, so the menu still takes the next press.
        Assert.True(Host.PressGUIButton("Quit") && Host.QuitRequested);
        Assert.True(Host.PressGUIButton("10-T10"));
        Assert.True(Host.RunUntil(() => SceneManager.ActiveSceneName == "Level", 2f));

        // The Escape handler returns to a scene named test_select_screen, which is registered here
        // just before it is needed.
        Host.RegisterScene("test_select_screen", () => { });
        Host.Load(() => new GameObject("Escape").AddComponent<Beldavik.Tests.QuitTestOnEscape>());
        Host.PressKey(KeyCode.Escape);
        Assert.True(Host.RunUntil(() => SceneManager.ActiveSceneName == "test_select_screen", 2f));
    }

    [Fact]
    public void TheAutoloaderLoadsItsSceneOnStartWithOrWithoutTheLoadingScreenAndNothingWithoutAName()
    {
        Boot(0.1f);
        string boot = SceneManager.ActiveSceneName;
        // An empty m_sceneToLoad loads nothing; half a second later the boot scene is still
        // active.
        Host.Load(() => Add<SceneAutoLoaderHook>(new GameObject("Hook"), "m_sceneToLoad", ""));
        Host.Run(0.5f);
        Assert.Equal(boot, SceneManager.ActiveSceneName);

        // With m_showLoadingScreen off, the scene loads directly and no loading screen is made.
        Host.Load(() => Add<SceneAutoLoaderHook>(new GameObject("Hook"), "m_sceneToLoad", "Level", "m_showLoadingScreen", false));
        Assert.True(Host.RunUntil(() => SceneManager.ActiveSceneName == "Level", 1f));
        Assert.Null(GameObject.Find("LoadingScreen(Clone)"));

        // Left at its default, the hook goes through the loading screen, which exists after one
        // step.
        Host.Load(() => Add<SceneAutoLoaderHook>(new GameObject("Hook"), "m_sceneToLoad", "Menu"));
        Host.Step();
        Assert.NotNull(GameObject.Find("LoadingScreen(Clone)"));
        Assert.True(Host.RunUntil(() => SceneManager.ActiveSceneName == "Menu", 2f));
    }

    [Fact]
    public void TheConsoleSetsTheViewDistanceOnEveryCameraStepsItRepeatsAndIsLockedWhileASceneLoads()
    {
        Boot();
        Camera[] cameras = new Camera[2];
        Host.Load(() =>
        {
            // Two cameras, each with its own ViewDistanceController, to check that a command
            // reaches every one.
            for (int i = 0; i < 2; i++) (cameras[i] = new GameObject("Camera" + i).AddComponent<Camera>()).gameObject.AddComponent<ViewDistanceController>();
        });

        DebugConsole.Execute("camera.setViewDistance(300)");
        Assert.Equal(new[] { 300f, 300f }, cameras.Select(c => c.farClipPlane));
        // The set value is also stored in SaveSystem.GlobalState under ViewDistance.
        Assert.Equal(300f, SaveSystem.GlobalState.Get("ViewDistance", 0f));
        DebugConsole.Execute("camera.setViewDistance(1000)");
        DebugConsole.Execute("camera.decreaseViewDistance(100)");
        // "!!" repeats the previous command, so the decrease runs twice. Together, the four
        // commands leave the second camera at 650.
        DebugConsole.Execute("!!");
        DebugConsole.Execute("camera.increaseViewDistance(50)");
        Assert.Equal(650f, cameras[1].farClipPlane);
        DebugConsole.Execute("camera.zoom(2)");
        // An unknown command is reported as a warning in the log. It does not throw, even with
        // ThrowExceptions on.
        Assert.Contains("Warning: Unknown command: camera.zoom(2)", Host.Logs);
        DebugConsole.Execute("help");
        // help logs each command with its parameter name and its description.
        Assert.Contains(Host.Logs, line => line.Contains("camera.setViewDistance(distance): Sets camera view distance."));

        // While a load is in progress the console is locked, so the 200 is not applied. Once the
        // load ends and the lock lifts, the stored distance is still 650.
        SceneManager.LoadSceneAsync("Level");
        DebugConsole.Execute("camera.setViewDistance(200)");
        Assert.True(Host.RunUntil(() => !DebugConsole.IsLocked, 1f));
        Assert.Equal(650f, SaveSystem.GlobalState.Get("ViewDistance", 0f));
    }
}
