// The start, saving: after a fight the player saves the game, wanders off and loses the crate, then loads
// the save; the save system brings back the scene's objects, the loot bag, the player and the dialogue state.
using System;
using Beldavik.Saving;
using Beldavik.SceneManagement;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class SaveScene
{
    public static void Run()
    {
        Console.WriteLine("== Saving and loading a game ==");
        PersistentDataManager.Reset(DatabaseResetOptions.KeepAllLoaded);
        var screen = Host.Prefab("LoadingScreen", go =>
        {
            go.AddComponent<Text>();
            new GameObject("Bar").AddComponent<Image>().transform.SetParent(go.transform);
        });
        var loader = Host.Prefab("SceneLoader", go => Add<SceneLoader>(go, "m_loadingScreenPrefab", screen, "m_loadingScreenScene", "Loading",
            "m_loadingBarPath", "Bar", "loadingTips", ScriptableObject.CreateInstance<SceneLoaderTips>(), "m_turnOffDelay", 0.5f));
        Host.RegisterScene("Loading", () => Console.WriteLine($"[{Time.time:0.00}s] Loading screen"));
        Host.RegisterScene("Village", () =>
        {
            var crate = Add<GameObjectSerializer>(new GameObject("Crate"), "m_id", "crate");
            crate.transform.position = new Vector3(2f, 0f, 3f);
            Add<SceneDataCollector>(new GameObject("Village"), "m_id", "Village", "m_serializers", new System.Collections.Generic.List<GameObjectSerializer> { crate });
            Add<PlayerCharacter>(new GameObject("Player"), "m_stats", new CharacterStats()).gameObject.AddComponent<PlayerController>();
            var snapshot = new GameObject("SnapshotCamera");
            Add<SaveSnapshotCamera>(snapshot, "m_camera", snapshot.AddComponent<Camera>(), "m_screenshotWidth", 320, "m_screenshotHeight", 180);
        });
        Host.Load(() =>
        {
            var boot = new GameObject("Boot");
            Add<SaveSystem>(boot, "m_maxAutoSaves", 3, "m_maxQuickSaves", 3);
            Add<Beldavik.SceneManagement.SceneManager>(boot, "m_sceneLoaderPrefab", loader, "m_dontDestroyOnLoad", true);
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("Village");
        Host.Step();
        if (SaveSystem.SaveGameManager.CurrentProfile == null) SaveSystem.SaveGameManager.CreateDefaultCharacterProfile();

        var player = GameObject.Find("Player").GetComponent<PlayerCharacter>();
        player.GainXP(120);
        player.transform.position = new Vector3(5f, 0f, 5f);
        DialogueLua.SetVariable("DummiesBeaten", 1);
        SaveSystem.SaveGame("After the fight");
        Host.Run(0.1f);
        Beldavik.Saving.SaveGame saveGame = SaveSystem.SaveGameManager.GetNewestSaveGame();
        Console.WriteLine($"[{Time.time:0.00}s] Saved '{saveGame.Title}' in {saveGame.SceneName} at {saveGame.Timestamp:T}: " +
            $"{System.IO.Path.GetFileName(saveGame.SavePath)}, screenshot {System.IO.File.Exists(saveGame.ScreenshotPath)}");
        Print("Before the load", player);

        player.GainXP(400);
        player.transform.position = new Vector3(-8f, 0f, 1f);
        UnityEngine.Object.Destroy(GameObject.Find("Crate"));
        DialogueLua.SetVariable("DummiesBeaten", 4);
        Host.Step();
        Print("Changed", player);

        SaveSystem.LoadGame(saveGame);
        Host.RunUntil(() => !SaveSystem.IsLoadingGame, 5f);
        Print("Loaded", GameObject.Find("Player").GetComponent<PlayerCharacter>());
    }

    static void Print(string when, PlayerCharacter player)
    {
        GameObject crate = GameObject.Find("Crate");
        Console.WriteLine($"[{Time.time:0.00}s] {when}: player at {player.transform.position}, level {player.Level}, XP {player.Experience}; " +
            $"crate {(crate != null ? "at " + crate.transform.position : "gone")}; DummiesBeaten = {DialogueLua.GetVariable("DummiesBeaten").AsInt}");
    }
}
