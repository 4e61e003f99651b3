// The start, booting: the boot scene's autoloader loads the level through the game's SceneManager and
// its loading screen (a tip, the progress bar); the player arrives hidden and locked while the level
// settles, then the debug console sets the camera's view distance.
using System;
using Beldavik;
using Beldavik.Saving;
using Beldavik.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class BootScene
{
    public static void Run()
    {
        Console.WriteLine("== Booting: the level loads through the loading screen ==");
        var tips = ScriptableObject.CreateInstance<SceneLoaderTips>();
        Host.Set(tips, "m_tips", new[] { "Unlock waystones to fast travel between them." });
        var screen = Host.Prefab("LoadingScreen", go =>
        {
            go.AddComponent<Text>();
            new GameObject("Bar").AddComponent<Image>().transform.SetParent(go.transform);
        });
        var loader = Host.Prefab("SceneLoader", go => Add<SceneLoader>(go, "m_loadingScreenPrefab", screen, "m_loadingScreenScene", "Loading",
            "m_loadingBarPath", "Bar", "loadingTips", tips, "m_turnOffDelay", 1f));
        Host.RegisterScene("Loading", () => Console.WriteLine($"[{Time.time:0.00}s] Loading screen scene"));
        Host.RegisterScene("Level", () =>
        {
            Add<PlayerCharacter>(new GameObject("Player"), "m_stats", new CharacterStats()).gameObject.AddComponent<PlayerController>()
                .transform.position = new Vector3(12f, 0f, 30f);
            new GameObject("Camera").AddComponent<Camera>().gameObject.AddComponent<ViewDistanceController>();
        });
        Host.RegisterScene("Boot", () =>
        {
            var boot = new GameObject("Boot");
            Add<SaveSystem>(boot);
            Add<Beldavik.SceneManagement.SceneManager>(boot, "m_sceneLoaderPrefab", loader, "m_dontDestroyOnLoad", true);
            Add<SceneAutoLoaderHook>(new GameObject("AutoLoader"), "m_sceneToLoad", "Level");
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("Boot");
        Host.Step();
        Host.Step();

        GameObject loadingScreen = GameObject.Find("LoadingScreen(Clone)");
        Console.WriteLine($"[{Time.time:0.00}s] Tip: {loadingScreen.GetComponent<Text>().text}");
        Image bar = loadingScreen.GetComponentInChildren<Image>();
        float shown = -1f;
        while (!PlayerController.Exists)
        {
            if (bar.fillAmount != shown) Console.WriteLine($"[{Time.time:0.00}s] Loading {(shown = bar.fillAmount) * 100f:0}%");
            Host.Step();
        }
        Host.Step();
        PlayerController player = PlayerController.GetInstance();
        Console.WriteLine($"[{Time.time:0.00}s] In {Beldavik.SceneManagement.SceneManager.ActiveSceneName}: player placed at {player.transform.position}, controllable {player.IsControllable}");
        Host.RunUntil(() => loadingScreen == null, 3f);
        Console.WriteLine($"[{Time.time:0.00}s] Level settled: loading screen gone, player controllable {player.IsControllable}");

        DebugConsole.Execute("camera.setViewDistance(300)");
        Console.WriteLine($"[{Time.time:0.00}s] Console 'camera.setViewDistance(300)': the camera sees {GameObject.Find("Camera").GetComponent<Camera>().farClipPlane} m");
        Host.Reset();
    }
}
