using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Beldavik;
using Beldavik.Saving;
using Beldavik.SceneManagement;
using Beldavik.UI;
using DarkTonic.MasterAudio;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class MenuTests : SceneTest
{
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "beldavik-menus-" + Guid.NewGuid().ToString("N"));
    readonly List<MenuState> m_states = new List<MenuState>();
    MenuStateMachine m_stack;

    public MenuTests()
    {
        Host.ThrowExceptions = true;
        Host.SetPersistentDataPath(m_dir);
        PersistentDataManager.Reset(DatabaseResetOptions.KeepAllLoaded);
    }

    public override void Dispose()
    {
        // a menu left open by a scene load keeps the game paused; the next test starts running
        while (TimeManager.IsPaused) TimeManager.UnPause();
        Host.ThrowExceptions = false;
        base.Dispose();
        if (Directory.Exists(m_dir)) Directory.Delete(m_dir, true);
    }

    static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        var c = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2) Host.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    /// <summary>The boot objects (the save system; the scene manager with its loader), then the scene "Menus": a
    /// menu stack starting at `start` and the states `build` adds, with a player when asked. The scene is built
    /// again whenever it is loaded again.</summary>
    void Menus(string start, Action build, bool player = false)
    {
        var screen = Host.Prefab("LoadingScreen", go =>
        {
            go.AddComponent<Text>();
            new GameObject("Bar").AddComponent<Image>().transform.SetParent(go.transform);
        });
        var loader = Host.Prefab("SceneLoader", go => Add<SceneLoader>(go, "m_loadingScreenPrefab", screen, "m_loadingScreenScene", "Loading",
            "m_loadingBarPath", "Bar", "loadingTips", ScriptableObject.CreateInstance<SceneLoaderTips>(), "m_turnOffDelay", 0.1f));
        Host.RegisterScene("Loading", () => { });
        Host.RegisterScene("Menus", () =>
        {
            m_states.Clear();
            m_stack = Add<MenuStateMachine>(new GameObject("Menus"), "m_startState", start);
            if (player) Player();
            build();
            Host.Set(m_stack, "m_states", m_states.ToArray());
        });
        Host.Load(() =>
        {
            var boot = new GameObject("Boot");
            Add<SaveSystem>(boot, "m_maxAutoSaves", 1);
            Add<Beldavik.SceneManagement.SceneManager>(boot, "m_sceneLoaderPrefab", loader, "m_dontDestroyOnLoad", true);
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menus");
        Host.Step();
        if (SaveSystem.SaveGameManager.CurrentProfile == null) SaveSystem.SaveGameManager.CreateDefaultCharacterProfile();
    }

    static PlayerController Player()
    {
        var player = new GameObject("Player") { tag = "Player" };
        var stats = new CharacterStats();
        stats.Reset();
        Host.Set(stats, "m_maxHealth", 100);
        Add<PlayerCharacter>(player, "m_stats", stats);
        player.AddComponent<PlayerCombatController>();
        var snapshot = new GameObject("Snapshot");
        Add<SaveSnapshotCamera>(snapshot, "m_camera", snapshot.AddComponent<Camera>(), "m_screenshotWidth", 64, "m_screenshotHeight", 36);
        return player.AddComponent<PlayerController>();
    }

    /// <summary>A menu state on its object, with its root panel and canvas group, listed by the stack.</summary>
    T Menu<T>(string id, MenuStackFlags flags, params object[] fields) where T : MenuState
    {
        var go = new GameObject(id);
        var panel = new GameObject(id + " panel");
        panel.transform.SetParent(go.transform);
        var state = Add<T>(go, fields);
        foreach (var (field, value) in new (string, object)[] { ("m_id", id), ("m_stackFlags", flags), ("m_rootPanel", panel), ("m_canvasGroup", go.AddComponent<CanvasGroup>()) })
            Host.Set(state, field, value);
        m_states.Add(state);
        return state;
    }

    /// <summary>A widget on the state's panel (or under the given parent), set as the state's field.</summary>
    static T Widget<T>(MenuState state, string field, Transform parent = null) where T : Component
    {
        var go = new GameObject(field);
        go.transform.SetParent(parent != null ? parent : Host.Get<GameObject>(state, "m_rootPanel").transform);
        T widget = go.AddComponent<T>();
        Host.Set(state, field, widget);
        return widget;
    }

    static void Click(object owner, string field) { Host.Click(Host.Get<Component>(owner, field).gameObject); }

    static bool Shown(MenuState state) { return Host.Get<GameObject>(state, "m_rootPanel").activeSelf; }

    static bool Focused(MenuState state) { return state.GetComponent<CanvasGroup>().interactable; }

    UIDialogBox Dialog()
    {
        var box = Menu<UIDialogBox>("UIDialogBox", MenuStackFlags.DrawOnly, "m_stateMachine", m_stack);
        foreach (string button in new[] { "m_acceptButton", "m_declineButton", "m_okButton" }) Widget<Button>(box, button);
        Widget<Text>(box, "m_content");
        return box;
    }

    UILoadingDialogBox LoadingBox()
    {
        var box = Menu<UILoadingDialogBox>("UILoadingDialogBox", MenuStackFlags.Blocked, "m_stateMachine", m_stack, "m_iconSpinSpeed", 90f);
        Widget<Text>(box, "m_content");
        Widget<Image>(box, "m_loadingIcon");
        return box;
    }

    /// <summary>The list of a save or load menu: the pooled entry, the list's root, the screenshot, the time-played
    /// label in its box, the dialog and the menu's buttons.</summary>
    static void SaveList(MenuState menu, UIDialogBox box, string actionButton)
    {
        Host.Set(menu, "m_dialogBox", box);
        Host.Set(menu, "m_saveEntryTemplate", Host.Prefab("Entry", go =>
        {
            var text = new GameObject("Text").AddComponent<Text>();
            text.transform.SetParent(go.transform);
            Add<UISaveGameEntry>(go, "m_content", text, "m_background", go.AddComponent<Image>(), "m_emptySlotText", "New save");
        }));
        Transform panel = Host.Get<GameObject>(menu, "m_rootPanel").transform;
        foreach (string part in new[] { "m_saveEntryRoot", "TimePlayed" }) new GameObject(part).transform.SetParent(panel);
        Host.Set(menu, "m_saveEntryRoot", panel.Find("m_saveEntryRoot"));
        Widget<Text>(menu, "m_timePlayedLabel", panel.Find("TimePlayed"));
        Widget<ScrollRect>(menu, "m_entryScrollView");
        Widget<Image>(menu, "m_saveSnapshotImage");
        Widget<Button>(menu, actionButton);
        Widget<Button>(menu, "m_deleteButton");
    }

    /// <summary>The texts of the listed entries, in order.</summary>
    static List<string> Entries(MenuState menu)
    {
        var texts = new List<string>();
        foreach (UISaveGameEntry entry in Host.Get<Transform>(menu, "m_saveEntryRoot").GetComponentsInChildren<UISaveGameEntry>())
            texts.Add(Host.Get<Text>(entry, "m_content").text);
        return texts;
    }

    static void Select(MenuState menu, string title)
    {
        foreach (UISaveGameEntry entry in Host.Get<Transform>(menu, "m_saveEntryRoot").GetComponentsInChildren<UISaveGameEntry>())
        {
            if (Host.Get<Text>(entry, "m_content").text.StartsWith(title)) Host.Click(entry.gameObject);
        }
    }

    static void Wire(MenuState state, string transition, UnityEngine.Object target, string method, object argument = null)
    {
        Host.AddPersistentListener(Host.Get<UnityEvent>(state, transition), target, method, argument);
    }

    [Fact]
    public void TheStackHidesOrDrawsTheStatesBeneathAndTheDialogsAnswer()
    {
        UIExtrasMenu home = null, options = null;
        UIDialogBox box = null;
        UILoadingDialogBox loading = null;
        Menus("Home", () =>
        {
            home = Menu<UIExtrasMenu>("Home", MenuStackFlags.HideAndDontUpdate);
            options = Menu<UIExtrasMenu>("Options", MenuStackFlags.HideAndDontUpdate);
            box = Dialog();
            loading = LoadingBox();
        });
        Assert.True(Shown(home) && Focused(home));
        Assert.False(Shown(options));

        m_stack.PushState("Options");
        Assert.False(Shown(home) || Focused(home));
        AsyncTask<bool> answer = box.Open("Reset all options?", UIDialogBox.ButtonLayout.AcceptAndDecline);
        Assert.Null(box.Open("Again?", UIDialogBox.ButtonLayout.OK));
        Assert.True(Shown(options) && Shown(box) && !Focused(options));
        Assert.Equal("Reset all options?", Host.Get<Text>(box, "m_content").text);
        Assert.False(Host.Get<Button>(box, "m_okButton").gameObject.activeSelf);
        Click(box, "m_declineButton");
        Assert.False(answer.IsRunning || answer.Value || box.IsOpen);
        Assert.True(Focused(options));
        answer = box.Open("Saved.", UIDialogBox.ButtonLayout.OK);
        Click(box, "m_okButton");
        Assert.True(answer.Value);

        m_stack.PopState();
        Assert.True(Shown(home) && Focused(home));
        loading.Open("Working...");
        loading.Open("Still working...");
        Host.Run(1f);
        Assert.True(Shown(loading) && Shown(home));
        Assert.InRange(Host.Get<Image>(loading, "m_loadingIcon").transform.localEulerAngles.z, 85f, 95f);
        loading.Close();
        Assert.False(Shown(loading));
        Assert.True(Shown(home) && Focused(home));
        m_stack.PopState();
        Assert.False(home.IsOpen);
    }

    [Fact]
    public void TheMainMenuStartsANewGameAsksFirstOverSavesContinuesAndQuits()
    {
        UIMainMenuHome home = null;
        UIDialogBox box = null;
        UINewGameMenu newGame = null;
        GameObject continueButton = null;
        Host.RegisterScene("Creation", () => Player());
        Menus("UIMainMenuHome", () =>
        {
            box = Dialog();
            home = Menu<UIMainMenuHome>("UIMainMenuHome", MenuStackFlags.HideAndDontUpdate, "m_dialogueBox", box, "m_characterCreationScene", "Creation");
            continueButton = new GameObject("Continue");
            Host.Set(home, "m_continueButton", continueButton);
            newGame = Menu<UINewGameMenu>("UINewGameMenu", MenuStackFlags.HideAndDontUpdate, "m_characterCreationScene", "Creation");
            Wire(home, "m_onShowExtrasScreen", m_stack, "PushState", "UINewGameMenu");
        });
        Assert.False(continueButton.activeSelf);
        home.ShowExtrasScreen();
        Assert.True(newGame.IsOpen && !Shown(home));
        newGame.StartNewGame();
        Assert.True(Host.RunUntil(() => GameObject.Find("Player") != null && !SaveSystem.IsLoadingGame, 5f));
        SaveSystem.SaveGame("Camp");
        Host.Run(0.1f);

        UnityEngine.SceneManagement.SceneManager.LoadScene("Menus");
        Host.Step();
        Assert.True(continueButton.activeSelf);
        home.StartNewGame();
        Assert.True(box.IsOpen);
        Click(box, "m_declineButton");
        Host.Run(1f);
        Assert.Null(GameObject.Find("Player"));
        home.ContinueLastGame();
        Assert.True(SaveSystem.IsLoadingGame);
        Assert.True(Host.RunUntil(() => !SaveSystem.IsLoadingGame, 5f));
        Assert.Equal("Creation", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        UnityEngine.SceneManagement.SceneManager.LoadScene("Menus");
        Host.Step();
        home.StartNewGame();
        Click(box, "m_acceptButton");
        Assert.True(Host.RunUntil(() => GameObject.Find("Player") != null && !SaveSystem.IsLoadingGame, 5f));

        SaveSystem.GlobalState.Set("MusicVolume", 0.25f);
        home.Quit();
        Assert.True(Host.QuitRequested);
        Assert.True(File.Exists(Path.Combine(m_dir, "user_settings.dat")));
    }

    [Fact]
    public void AClassTabIsClickedOnlyWhileInteractableAndShowsWhetherItsClassIsChosen()
    {
        PlayerClassTab tab = null;
        Host.Load(() =>
        {
            tab = Add<PlayerClassTab>(new GameObject("Mage"), "m_content", PlayerClassType.Mage, "m_normal", Sprite(), "m_selected", Sprite());
            new GameObject("Label").AddComponent<Text>().transform.SetParent(tab.transform);
        });
        var clicked = new List<PlayerClassType>();
        tab.Clicked += t => clicked.Add(t.Content);
        Host.Click(tab.gameObject);
        tab.Interactable = false;
        Host.Click(tab.gameObject);
        Assert.Equal(new[] { PlayerClassType.Mage }, clicked);
        tab.OnContentChanged(PlayerClassType.Ranger);
        Assert.Same(Host.Get<Sprite>(tab, "m_normal"), tab.GetComponent<Image>().overrideSprite);
        tab.OnContentChanged(PlayerClassType.Mage);
        Assert.Same(Host.Get<Sprite>(tab, "m_selected"), tab.GetComponent<Image>().overrideSprite);
    }

    static Sprite Sprite() { return UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero); }

    [Fact]
    public void PauseStopsGameTimeAndOffersSavingOutOfCombatAndDeathOpensGameOverThatLoadsTheLastSave()
    {
        UIDialogBox box = null;
        UIPauseMenuHome pause = null;
        UIGameOverMenu gameOver = null;
        Menus(null, () =>
        {
            box = Dialog();
            pause = Menu<UIPauseMenuHome>("UIPauseMenuHome", MenuStackFlags.HideAndDontUpdate, "m_menuStateMachine", m_stack, "m_dialogBox", box);
            Widget<Button>(pause, "m_saveGameButton");
            gameOver = Menu<UIGameOverMenu>("UIGameOverMenu", MenuStackFlags.HideAndDontUpdate, "m_menuStateMachine", m_stack, "m_openDelay", 1f);
            Widget<Button>(gameOver, "m_loadLastSaveGameButton");
            Widget<Button>(gameOver, "m_loadSaveGameButton");
        }, player: true);
        var player = PlayerController.GetInstance();
        Func<int> saveScreens = Count(pause, "m_onShowSaveGameScreen");

        Host.Set(player.GetComponent<CombatController>(), "m_isInCombat", true);
        pause.Open();
        Assert.True(TimeManager.IsPaused);
        Assert.False(Host.Get<Button>(pause, "m_saveGameButton").interactable);
        pause.ShowSaveGameScreen();
        Assert.True(box.IsOpen);
        Click(box, "m_okButton");
        pause.Close();
        Assert.False(TimeManager.IsPaused);
        Host.Set(player.GetComponent<CombatController>(), "m_isInCombat", false);
        pause.Open();
        Assert.True(Host.Get<Button>(pause, "m_saveGameButton").interactable);
        pause.ShowSaveGameScreen();
        Assert.Equal(1, saveScreens());
        pause.Close();

        player.Character.GainXP(150);
        SaveSystem.SaveGame("Before the fight");
        Host.Run(0.1f);
        player.Character.GainXP(300);
        player.Character.TakeDamage(null, 1000);
        Host.Run(0.5f);
        Assert.False(gameOver.IsOpen);
        Host.Run(1f);
        Assert.True(gameOver.IsOpen && TimeManager.IsPaused);
        Assert.True(Host.Get<Button>(gameOver, "m_loadLastSaveGameButton").interactable);
        gameOver.LoadLastSaveGame();
        Assert.True(Host.RunUntil(() => !SaveSystem.IsLoadingGame, 5f));
        Assert.Equal(150, PlayerController.GetInstance().Character.Experience);
    }

    [Fact]
    public void TheSaveMenuSavesIntoTheEmptySlotOrOverAChosenSaveAndTheLoadMenuLoadsAndDeletesAfterAsking()
    {
        UIDialogBox box = null;
        UISaveNamePopup popup = null;
        UISaveGameMenu save = null;
        UILoadGameMenu load = null;
        Menus(null, () =>
        {
            box = Dialog();
            popup = Menu<UISaveNamePopup>("UISaveNamePopup", MenuStackFlags.DrawOnly, "m_stateMachine", m_stack);
            Widget<Button>(popup, "m_acceptButton");
            Widget<Button>(popup, "m_declineButton");
            Widget<InputField>(popup, "m_inputField");
            save = Menu<UISaveGameMenu>("UISaveGameMenu", MenuStackFlags.HideAndDontUpdate, "m_saveNamePopup", popup);
            SaveList(save, box, "m_saveButton");
            load = Menu<UILoadGameMenu>("UILoadGameMenu", MenuStackFlags.HideAndDontUpdate);
            SaveList(load, box, "m_loadButton");
        }, player: true);
        var name = Host.Get<InputField>(popup, "m_inputField");
        SaveSystem.AutoSave();
        Host.Run(0.1f);

        m_stack.ChangeState("UISaveGameMenu");
        Assert.Equal(new[] { "New save" }, Entries(save));
        Select(save, "New save");
        save.SaveGame();
        Host.Type(name, "Camp");
        Click(popup, "m_acceptButton");
        Host.Run(0.1f);
        Assert.Equal(2, Entries(save).Count);
        Select(save, "Camp");
        Assert.True(Host.Get<Image>(save, "m_saveSnapshotImage").enabled);
        Assert.Equal("Time Played: 0:0:0", Host.Get<Text>(save, "m_timePlayedLabel").text);
        save.SaveGame();
        Click(box, "m_acceptButton");
        Host.Step();
        Assert.Equal("Camp", name.text);
        Host.Type(name, "Camp, rested");
        Click(popup, "m_acceptButton");
        Host.Run(0.1f);
        Assert.Equal(2, Entries(save).Count);
        Assert.StartsWith("Camp, rested - ", Entries(save)[1]);

        m_stack.ChangeState("UILoadGameMenu");
        Assert.Equal(2, Entries(load).Count);
        Select(load, "Camp");
        load.DeleteSaveGame();
        Click(box, "m_declineButton");
        Host.Step();
        Assert.Equal(2, Entries(load).Count);
        load.LoadSaveGame();
        Assert.True(SaveSystem.IsLoadingGame);
        Assert.True(Host.RunUntil(() => !SaveSystem.IsLoadingGame, 5f));
        m_stack.ChangeState("UILoadGameMenu");
        Select(load, "Camp");
        load.DeleteSaveGame();
        Click(box, "m_acceptButton");
        Host.Step();
        Assert.Single(Entries(load));
        Assert.Equal(1, SaveSystem.SaveGameManager.SaveGameCount);
    }
}
