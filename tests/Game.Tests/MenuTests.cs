/*
 * Builds menu scenes from code and checks the game's menus: how the menu stack hides, draws and
 * focuses states and dialogs, along with the main, pause, game-over, save, load, options, intro,
 * credits and feedback menus, a class tab and the HUD bars. Menus loads the boot objects and
 * registers a Menus scene whose builder recreates the stack and the states that Menu<T> adds to a
 * shared list. Because of that, every reload yields fresh objects, and the locals a test captured
 * in its build callback are reassigned to them. Each test keeps its saves and settings in its own
 * temporary folder, which Dispose deletes.
 */
using Beldavik.Customization;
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
    /// <summary>
    /// A new folder name for each test instance, so each test starts with no saves or settings
    /// file.
    /// </summary>
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "beldavik-menus-" + Guid.NewGuid().ToString("N"));
    readonly List<MenuState> m_states = new List<MenuState>();
    MenuStateMachine m_stack;

    /// <summary>
    /// Makes host exceptions fail the test and points the persistent data path at this test's
    /// folder. It also resets the dialogue database's saved state while keeping the loaded
    /// databases.
    /// </summary>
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
        // Removed last, after the base teardown, and only if something was written there.
        if (Directory.Exists(m_dir)) Directory.Delete(m_dir, true);
    }

    /// <summary>The boot objects (the save system; the scene manager with its loader), then the scene "Menus": a
    /// menu stack starting at `start` and the states `build` adds, with a player when asked. The scene is built
    /// again whenever it is loaded again.</summary>
    void Menus(string start, Action build, bool player = false)
    {
        // The loading screen prefab is a text plus a child image named Bar, which is the path the
        // loader is given in m_loadingBarPath.
        var screen = Host.Prefab("LoadingScreen", go =>
        {
            go.AddComponent<Text>();
            new GameObject("Bar").AddComponent<Image>().transform.SetParent(go.transform);
        });
        // The loader shows the screen in the Loading scene, registered empty just below, and has a
        // turn-off delay of 0.1 seconds.
        var loader = Host.Prefab("SceneLoader", go => Add<SceneLoader>(go, "m_loadingScreenPrefab", screen, "m_loadingScreenScene", "Loading",
            "m_loadingBarPath", "Bar", "loadingTips", ScriptableObject.CreateInstance<SceneLoaderTips>(), "m_turnOffDelay", 0.1f));
        Host.RegisterScene("Loading", () => { });
        Host.RegisterScene("Menus", () =>
        {
            // Cleared on each build, because a reload runs this builder again and would otherwise
            // list the old states beside the new ones.
            m_states.Clear();
            m_stack = Add<MenuStateMachine>(new GameObject("Menus"), "m_startState", start);
            if (player) Player();
            build();
            // Set after build so the stack receives every state Menu<T> added during this build,
            // in the order they were added.
            Host.Set(m_stack, "m_states", m_states.ToArray());
        });
        // The boot objects come first. The Menus scene is then loaded and stepped once so its
        // states start.
        Host.Load(() =>
        {
            var boot = new GameObject("Boot");
            Add<SaveSystem>(boot, "m_maxAutoSaves", 1);
            Add<Beldavik.SceneManagement.SceneManager>(boot, "m_sceneLoaderPrefab", loader, "m_dontDestroyOnLoad", true);
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menus");
        Host.Step();
        // A default character profile is created only when none exists, as on the first call. A
        // later call in the same test keeps the current profile.
        if (SaveSystem.SaveGameManager.CurrentProfile == null) SaveSystem.SaveGameManager.CreateDefaultCharacterProfile();
    }

    /// <summary>
    /// Builds a Player-tagged object with fresh stats at 100 maximum health, the combat and player
    /// controllers, and a separate snapshot camera set to 64 by 36 screenshots.
    /// </summary>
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
        // The shared fields are set after Add, so they win over any field of the same name passed
        // in fields. The canvas group created here is what Focused reads.
        foreach (var (field, value) in new (string, object)[] { ("m_id", id), ("m_stackFlags", flags), ("m_rootPanel", panel), ("m_canvasGroup", go.AddComponent<CanvasGroup>()) })
            Host.Set(state, field, value);
        // The list is handed to the stack only at the end of a Menus build. Menu<T> therefore has
        // to be called inside a build callback.
        m_states.Add(state);
        return state;
    }

    /// <summary>A widget on the state's panel (or under the given parent), set as the state's field.</summary>
    static T Widget<T>(MenuState state, string field, Transform parent = null) where T : Component
    {
        var go = new GameObject(field);
        // Parenting to the root panel ties the widget's visibility to whether its state is shown.
        go.transform.SetParent(parent != null ? parent : Host.Get<GameObject>(state, "m_rootPanel").transform);
        T widget = go.AddComponent<T>();
        Host.Set(state, field, widget);
        return widget;
    }

    /// <summary>
    /// Clicks the game object of whatever component the owner's field holds.
    /// </summary>
    static void Click(object owner, string field) { Host.Click(Host.Get<Component>(owner, field).gameObject); }

    /// <summary>
    /// A state counts as shown when its root panel is active and as focused when its canvas group
    /// is interactable; the stack flags change these two things.
    /// </summary>
    static bool Shown(MenuState state) { return Host.Get<GameObject>(state, "m_rootPanel").activeSelf; }

    static bool Focused(MenuState state) { return state.GetComponent<CanvasGroup>().interactable; }

    UIDialogBox Dialog()
    {
        // DrawOnly keeps the state beneath visible while the dialog is open, as the stack test
        // checks with the options menu.
        var box = Menu<UIDialogBox>("UIDialogBox", MenuStackFlags.DrawOnly, "m_stateMachine", m_stack);
        foreach (string button in new[] { "m_acceptButton", "m_declineButton", "m_okButton" }) Widget<Button>(box, button);
        Widget<Text>(box, "m_content");
        return box;
    }

    UILoadingDialogBox LoadingBox()
    {
        // Blocked, with the icon spinning at 90 degrees a second, so after one second the stack
        // test expects the icon's z angle near 90.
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
        // Every entry is made from this template: a text child for its label, an image background,
        // and a label for an empty slot.
        Host.Set(menu, "m_saveEntryTemplate", Host.Prefab("Entry", go =>
        {
            var text = new GameObject("Text").AddComponent<Text>();
            text.transform.SetParent(go.transform);
            Add<UISaveGameEntry>(go, "m_content", text, "m_background", go.AddComponent<Image>(), "m_emptySlotText", "New save");
        }));
        Transform panel = Host.Get<GameObject>(menu, "m_rootPanel").transform;
        // Both parts are created first and then found by name, so the time-played label sits
        // inside its TimePlayed box rather than directly on the panel.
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
        // Children come back in hierarchy order, which is the list's display order, so tests can
        // index entries such as [1].
        foreach (UISaveGameEntry entry in Host.Get<Transform>(menu, "m_saveEntryRoot").GetComponentsInChildren<UISaveGameEntry>())
            texts.Add(Host.Get<Text>(entry, "m_content").text);
        return texts;
    }

    static void Select(MenuState menu, string title)
    {
        foreach (UISaveGameEntry entry in Host.Get<Transform>(menu, "m_saveEntryRoot").GetComponentsInChildren<UISaveGameEntry>())
        {
            // This is a prefix match and every matching entry is clicked, so Camp also matches a
            // save later renamed to start with Camp.
            if (Host.Get<Text>(entry, "m_content").text.StartsWith(title)) Host.Click(entry.gameObject);
        }
    }

    /// <summary>The scrolling credits' text, view, layout and fitter on the state's panel.</summary>
    static void Credits(MenuState state)
    {
        // The credits text comes from a text asset. The credits test reads the scroll position and
        // padding from the view and layout.
        Host.Set(state, "m_creditsContent", Host.NewTextAsset("Credits", "Made by the Beldavik team"));
        Widget<Text>(state, "m_creditsField");
        Widget<ScrollRect>(state, "m_scrollView");
        Widget<VerticalLayoutGroup>(state, "m_creditsLayout");
        Widget<ContentSizeFitter>(state, "m_creditsFitter");
    }

    static void Wire(MenuState state, string transition, UnityEngine.Object target, string method, object argument = null)
    {
        // Adds a persistent listener to the state's UnityEvent, so raising that event calls the
        // method on the target with the argument, if one is given, for example PushState with a
        // state id.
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
            Menu<UIExtrasMenu>("Popup", MenuStackFlags.DrawOnly);
            box = Dialog();
            loading = LoadingBox();
        });
        // Home is the start state. Options, Popup and the dialogs are listed but closed.
        Assert.True(Shown(home) && Focused(home));
        Assert.False(Shown(options));

        m_stack.PushState("Options");
        // Options uses HideAndDontUpdate, so pushing it hides home and takes its focus.
        Assert.False(Shown(home) || Focused(home));
        AsyncTask<bool> answer = box.Open("Reset all options?", UIDialogBox.ButtonLayout.AcceptAndDecline);
        // A second Open while the dialog is open returns null and leaves the first question
        // showing.
        Assert.Null(box.Open("Again?", UIDialogBox.ButtonLayout.OK));
        Assert.True(Shown(options) && Shown(box) && !Focused(options));
        Assert.Equal("Reset all options?", Host.Get<Text>(box, "m_content").text);
        // The accept-and-decline layout hides the OK button.
        Assert.False(Host.Get<Button>(box, "m_okButton").gameObject.activeSelf);
        Click(box, "m_declineButton");
        // Declining completes the answer as false and closes the box, which gives focus back to
        // options.
        Assert.False(answer.IsRunning || answer.Value || box.IsOpen);
        Assert.True(Focused(options));
        answer = box.Open("Saved.", UIDialogBox.ButtonLayout.OK);
        // a popup drawn over the dialog, once closed, leaves the options beneath the dialog without focus
        m_stack.PushState("Popup");
        m_stack.PopState();
        Assert.False(Focused(options));
        Click(box, "m_okButton");
        Assert.True(answer.Value);

        m_stack.PopState();
        Assert.True(Shown(home) && Focused(home));
        // Opening twice replaces the text. After one second at 90 degrees a second, the icon has
        // turned about 90 degrees, and the Blocked box leaves home drawn beneath it.
        loading.Open("Working...");
        loading.Open("Still working...");
        Host.Run(1f);
        Assert.True(Shown(loading) && Shown(home));
        Assert.InRange(Host.Get<Image>(loading, "m_loadingIcon").transform.localEulerAngles.z, 85f, 95f);
        // Closing the loading box returns focus to home, and popping home leaves the stack empty.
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
        // The Creation scene only adds a player, so a player appearing shows that a game has
        // started in that scene.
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
        // With no save yet, the continue button starts hidden.
        Assert.False(continueButton.activeSelf);
        // The extras event is wired to push the new-game menu, which hides home.
        home.ShowExtrasScreen();
        Assert.True(newGame.IsOpen && !Shown(home));
        newGame.StartNewGame();
        // The new game loads Creation, and the save named Camp is written once loading ends.
        Assert.True(Host.RunUntil(() => GameObject.Find("Player") != null && !SaveSystem.IsLoadingGame, 5f));
        SaveSystem.SaveGame("Camp");
        Host.Run(0.1f);

        // Reloading Menus runs the builder again, so home, box and continueButton now point at the
        // new objects, and the save makes continue visible.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menus");
        Host.Step();
        Assert.True(continueButton.activeSelf);
        // With a save present, starting a new game asks first. Declining keeps the menu and no
        // player appears.
        home.StartNewGame();
        Assert.True(box.IsOpen);
        Click(box, "m_declineButton");
        Host.Run(1f);
        Assert.Null(GameObject.Find("Player"));
        // Continuing loads the last save, whose scene is Creation.
        home.ContinueLastGame();
        Assert.True(SaveSystem.IsLoadingGame);
        Assert.True(Host.RunUntil(() => !SaveSystem.IsLoadingGame, 5f));
        Assert.Equal("Creation", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        UnityEngine.SceneManagement.SceneManager.LoadScene("Menus");
        Host.Step();
        home.StartNewGame();
        // Accepting the dialog starts the new game after all.
        Click(box, "m_acceptButton");
        Assert.True(Host.RunUntil(() => GameObject.Find("Player") != null && !SaveSystem.IsLoadingGame, 5f));

        // Quitting after a global setting has changed requests the quit and writes
        // user_settings.dat into the test folder.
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
            // The tab shows the Mage class and has separate normal and selected sprites.
            tab = Add<PlayerClassTab>(new GameObject("Mage"), "m_content", PlayerClassType.Mage, "m_normal", Sprite(), "m_selected", Sprite());
            new GameObject("Label").AddComponent<Text>().transform.SetParent(tab.transform);
        });
        var clicked = new List<PlayerClassType>();
        tab.Clicked += t => clicked.Add(t.Content);
        // The second click comes while the tab is not interactable, so Clicked fires only once.
        Host.Click(tab.gameObject);
        tab.Interactable = false;
        Host.Click(tab.gameObject);
        Assert.Equal(new[] { PlayerClassType.Mage }, clicked);
        // With another class chosen the tab shows its normal sprite; with its own class it shows
        // the selected one.
        tab.OnContentChanged(PlayerClassType.Ranger);
        Assert.Same(Host.Get<Sprite>(tab, "m_normal"), tab.GetComponent<Image>().overrideSprite);
        tab.OnContentChanged(PlayerClassType.Mage);
        Assert.Same(Host.Get<Sprite>(tab, "m_selected"), tab.GetComponent<Image>().overrideSprite);
    }

    /// <summary>
    /// A 4 by 4 sprite on a new texture, which is enough for comparing references.
    /// </summary>
    static Sprite Sprite() { return UnityEngine.Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero); }

    [Fact]
    public void PauseStopsGameTimeAndOffersSavingOutOfCombatAndDeathOpensGameOverThatLoadsTheLastSave()
    {
        UIDialogBox box = null;
        UIPauseMenuHome pause = null;
        UIGameOverMenu gameOver = null;
        // No start state, so no menu is open until a test opens one.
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

        // In combat the save button is disabled, and asking for the save screen opens the dialog
        // instead.
        Host.Set(player.GetComponent<CombatController>(), "m_isInCombat", true);
        pause.Open();
        Assert.True(TimeManager.IsPaused);
        Assert.False(Host.Get<Button>(pause, "m_saveGameButton").interactable);
        pause.ShowSaveGameScreen();
        Assert.True(box.IsOpen);
        Click(box, "m_okButton");
        // Closing the pause menu resumes game time.
        pause.Close();
        Assert.False(TimeManager.IsPaused);
        Host.Set(player.GetComponent<CombatController>(), "m_isInCombat", false);
        pause.Open();
        Assert.True(Host.Get<Button>(pause, "m_saveGameButton").interactable);
        pause.ShowSaveGameScreen();
        // Only the request made out of combat is expected to raise the save-screen event.
        Assert.Equal(1, saveScreens());
        pause.Close();

        // The save holds 150 XP. The 300 gained afterwards is lost when the game over menu loads
        // that save.
        player.Character.GainXP(150);
        SaveSystem.SaveGame("Before the fight");
        Host.Run(0.1f);
        player.Character.GainXP(300);
        player.Character.TakeDamage(null, 1000);
        // The open delay is one second, so half a second after death the menu is still closed, and
        // after 1.5 seconds it is open with time paused.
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
        // An autosave exists before the save menu opens, yet the save menu is expected to list
        // only the empty slot.
        SaveSystem.AutoSave();
        Host.Run(0.1f);

        m_stack.ChangeState("UISaveGameMenu");
        Assert.Equal(new[] { "New save" }, Entries(save));
        // Saving into the empty slot opens the name popup, and accepting Camp adds a second entry.
        Select(save, "New save");
        save.SaveGame();
        Host.Type(name, "Camp");
        Click(popup, "m_acceptButton");
        Host.Run(0.1f);
        Assert.Equal(2, Entries(save).Count);
        Select(save, "Camp");
        // Selecting a save shows its snapshot and a time played of zero hours and zero minutes.
        Assert.True(Host.Get<Image>(save, "m_saveSnapshotImage").enabled);
        Assert.StartsWith("Time Played: 0:0:", Host.Get<Text>(save, "m_timePlayedLabel").text);
        // Saving over a chosen save asks first. Accepting opens the popup prefilled with that
        // save's name, and the renamed save replaces the old one, so there are still two entries.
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
        // Two entries are expected in the load menu as well.
        Assert.Equal(2, Entries(load).Count);
        Select(load, "Camp");
        load.DeleteSaveGame();
        // Declining the delete keeps both entries. The load then runs to completion before the
        // menu is reopened.
        Click(box, "m_declineButton");
        Host.Step();
        Assert.Equal(2, Entries(load).Count);
        load.LoadSaveGame();
        Assert.True(SaveSystem.IsLoadingGame);
        Assert.True(Host.RunUntil(() => !SaveSystem.IsLoadingGame, 5f));
        m_stack.ChangeState("UILoadGameMenu");
        Select(load, "Camp");
        load.DeleteSaveGame();
        // Accepting deletes the selected save, leaving one entry and one save game: the autosave.
        Click(box, "m_acceptButton");
        Host.Step();
        Assert.Single(Entries(load));
        Assert.Equal(1, SaveSystem.SaveGameManager.SaveGameCount);
    }

    [Fact]
    public void OptionsShowTheStoredSettingsSetTheVolumesLiveAndWriteTheSettingsFileOnLeaving()
    {
        UIOptionsMenu options = null;
        MasterAudio audio = null;
        PlaylistController music = null;
        Menus(null, () =>
        {
            // Master Audio with one SFX bus and a one-song Menu playlist, so the volume sliders
            // have something to set.
            audio = Add<MasterAudio>(new GameObject("MasterAudio"), "m_groupBuses", new List<GroupBus> { new GroupBus { busName = "SFX" } },
                "m_musicPlaylists", new List<Playlist> { new Playlist { playlistName = "Menu", songs = { Host.NewAudioClip("Theme", 60f) } } });
            music = Add<PlaylistController>(new GameObject("playlist_controller"), "m_startPlaylistName", "Menu");
            options = Menu<UIOptionsMenu>("UIOptionsMenu", MenuStackFlags.HideAndDontUpdate, "m_sfxBusNames", new[] { "SFX" });
            foreach (string slider in new[] { "m_viewDistance", "m_lookSensitivity", "m_music", "m_sfx", "m_difficulty" }) Widget<Slider>(options, slider);
            foreach (string toggle in new[] { "m_autoAim", "m_invertY", "m_antialiasing", "m_ssao", "m_vignetting", "m_bloom", "m_fxPro", "m_halfResolution", "m_dynamicFog" })
                Widget<Toggle>(options, toggle);
            Host.Get<Slider>(options, "m_viewDistance").maxValue = 1000f;
        });
        Slider viewDistance = Host.Get<Slider>(options, "m_viewDistance");
        // The stored values are written before the menu opens, which is expected to read them into
        // the widgets; Bloom on also turns on and stores FXPro.
        SaveSystem.GlobalState.Set("ViewDistance", 300f);
        SaveSystem.GlobalState.Set("Bloom", true);
        m_stack.ChangeState("UIOptionsMenu");
        Assert.Equal(300f, viewDistance.value);
        Assert.True(Host.Get<Toggle>(options, "m_bloom").isOn && Host.Get<Toggle>(options, "m_fxPro").isOn);
        Assert.True(SaveSystem.GlobalState.Get<bool>("FXPro"));

        // The sliders act live: after half a second the playlist volume is 0.2 and the SFX bus
        // volume is 0.3.
        Host.Get<Slider>(options, "m_music").value = 0.2f;
        Host.Get<Slider>(options, "m_sfx").value = 0.3f;
        Host.Run(0.5f);
        Assert.Equal(0.2f, music.PlaylistVolume, 3);
        Assert.Equal(0.3f, Host.Get<List<GroupBus>>(audio, "m_groupBuses")[0].volume, 3);
        // Half resolution and a view distance of 600 are applied, and ClearAll leaves the menu.
        Host.Click(Host.Get<Toggle>(options, "m_halfResolution").gameObject);
        viewDistance.value = 600f;
        options.ApplyChanges();
        m_stack.ClearAll();

        // the next start reads the settings file: the camera's view distance and the resolution scale
        Host.Reset();
        Host.SetDisplayResolution(1920, 1080);
        Camera camera = null;
        Menus(null, () =>
        {
            camera = new GameObject("Camera").AddComponent<Camera>();
            camera.gameObject.AddComponent<ViewDistanceController>();
            Add<ResolutionScale>(camera.gameObject, "m_resolutionScale", 50);
        });
        // The stored view distance of 600 becomes the camera's far clip plane.
        Assert.Equal(600f, camera.farClipPlane);
        Assert.Equal(0.3f, SaveSystem.GlobalState.Get<float>("SFXVolume"), 3);
        // Half resolution at a scale of 50 halves the display, so 1920 by 1080 becomes 960 by 540.
        Assert.Equal((960, 540), (Screen.width, Screen.height));
    }

    [Fact]
    public void TheBarsFollowTheCurrentClassAndTheXPAndTheBuffIconItsBuff()
    {
        PlayerClassManager classes = null;
        Image health = null, energy = null, xp = null;
        BuffIcon icon = null;
        UIBreathMeter breath = null;
        Host.Load(() =>
        {
            var player = Player().gameObject;
            var warrior = new PlayerClass();
            var mage = new PlayerClass();
            // Warrior has 100 maximum health and mage 50, both with 100 energy, and each class
            // gets its own stats object.
            foreach (var (playerClass, type, maxHealth) in new[] { (warrior, PlayerClassType.Warrior, 100), (mage, PlayerClassType.Mage, 50) })
            {
                var stats = new CharacterStats();
                stats.Reset();
                Host.Set(stats, "m_maxHealth", maxHealth);
                Host.Set(stats, "m_maxEnergy", 100);
                Host.Set(playerClass, "m_type", type);
                Host.Set(playerClass, "m_stats", stats);
            }
            classes = Add<PlayerClassManager>(player, "m_warrior", warrior, "m_mage", mage);
            health = Add<HealthBar>(new GameObject("Health")).GetComponent<Image>();
            energy = Add<EnergyBar>(new GameObject("Energy")).GetComponent<Image>();
            xp = Add<XPBar>(new GameObject("XP")).GetComponent<Image>();
            var buffIcon = new GameObject("Buff");
            icon = Add<BuffIcon>(buffIcon, "m_icon", buffIcon.AddComponent<Image>(), "m_cooldownLayer", new GameObject("Cooldown").AddComponent<Image>());
            player.AddComponent<CharacterController>();
            var mouth = new GameObject("Mouth").transform;
            mouth.SetParent(player.transform, false);
            mouth.localPosition = new Vector3(0f, 1.6f, 0f);
            warrior.avatarProperties = Add<AvatarPrefabSettings>(new GameObject("Avatar"), "mouthSocket", mouth);
            breath = Add<UIBreathMeter>(new GameObject("Breath"), "m_breathBar", new GameObject("Air").AddComponent<Image>());
            Add<PlayerBreathController>(player, "m_breathMeter", breath);
            var pool = new GameObject("Pool");
            pool.transform.position = new Vector3(0f, 0f, 10f);
            var water = pool.AddComponent<BoxCollider>();
            water.size = new Vector3(4f, 4f, 4f);
            water.isTrigger = true;
            pool.AddComponent<WaterVolume>();
        });
        Host.Step();
        var character = PlayerController.GetInstance().Character;
        // Full health and energy with no XP fill the bars to 1, 1 and 0.
        Assert.Equal((1f, 1f, 0f), (health.fillAmount, energy.fillAmount, xp.fillAmount));

        character.TakeDamage(null, 25);
        classes.CurrentClass.Energy = 40;
        character.GainXP(character.NextLevelExperience / 2);
        // Losing 25 of 100 health gives 0.75, energy at 40 of 100 gives 0.4, and half the XP to
        // the next level gives 0.5.
        Assert.Equal((0.75f, 0.4f, 0.5f), (health.fillAmount, energy.fillAmount, xp.fillAmount));
        classes.UnlockPlayerClass(PlayerClassType.Mage);
        classes.ChangeClass(PlayerClassType.Mage);
        // After the switch the health bar follows the mage: 10 damage out of 50 leaves 40, a fill
        // of 0.8. Setting the warrior's own health to 10 does not move the bar, and the mage's
        // energy is full.
        classes.Warrior.Health = 10;
        character.TakeDamage(null, 10);
        Assert.Equal(0.8f, health.fillAmount, 3);
        Assert.Equal(1f, energy.fillAmount);

        var skill = ScriptableObject.CreateInstance<Skill>();
        Host.Set(skill, "m_icon", Sprite());
        // A four-second armor buff from a skill with an icon: after one second three quarters of
        // it remain, so the cooldown layer fills to 0.75.
        var buff = new ArmorBuff(skill, 4f);
        character.AddBuff(buff);
        icon.Initialize(buff);
        Host.Run(1f);
        Assert.Same(skill.Icon, Host.Get<Image>(icon, "m_icon").overrideSprite);
        Assert.Equal(0.75, Host.Get<Image>(icon, "m_cooldownLayer").fillAmount, 0.01);

        // Back to warrior, whose avatar has the mouth socket 1.6 above the player. At y -1 the
        // mouth is at 0.6, inside the pool's box, which spans -2 to 2 around its centre at z 10.
        classes.ChangeClass(PlayerClassType.Warrior);
        character.transform.position = new Vector3(0f, -1f, 10f);
        Host.Run(2f);
        Assert.True(breath.gameObject.activeSelf);
        // After two seconds under water the breath bar is expected near 0.8. Back out of the
        // water, the meter hides again within a second.
        Assert.Equal(0.8f, Host.Get<Image>(breath, "m_breathBar").fillAmount, 2);
        character.transform.position = Vector3.zero;
        Host.Run(1f);
        Assert.False(breath.gameObject.activeSelf);
    }

    [Fact]
    public void TheIntroFadesItsSlidesWhileItsMusicPlaysThenGoesOnAndTheCreditsScrollAndReturn()
    {
        UIIntroMenu intro = null;
        UICreditsMenu credits = null;
        var slides = new List<Sprite> { Sprite(), Sprite(), Sprite(), Sprite() };
        Host.RegisterScene("MainMenu", () => new GameObject("Main menu"));
        Menus("UIIntroMenu", () =>
        {
            // The theme lasts three seconds, and the slides wait 0.5 seconds between fades of 0.2
            // seconds. After the intro, MainMenu is loaded.
            intro = Menu<UIIntroMenu>("UIIntroMenu", MenuStackFlags.HideAndDontUpdate, "m_audioClip", Host.NewAudioClip("Theme", 3f), "m_images", slides,
                "m_delayBetweenImages", 0.5f, "fadeDuration", 0.2f, "m_nextScene", "MainMenu", "m_scrollSpeed", 0.1f);
            intro.gameObject.AddComponent<AudioSource>();
            // The main image starts transparent, so the first check sees the fade-in.
            Widget<Image>(intro, "m_image").color = new Color(1f, 1f, 1f, 0f);
            Widget<Image>(intro, "m_secondaryImage");
            Credits(intro);
            credits = Menu<UICreditsMenu>("UICreditsMenu", MenuStackFlags.HideAndDontUpdate, "m_scrollSpeed", 0.5f);
            Credits(credits);
            Wire(credits, "m_onGoBack", m_stack, "PopState");
        });
        Image image = Host.Get<Image>(intro, "m_image");
        float start = Time.time;
        Assert.True(intro.GetComponent<AudioSource>().isPlaying);
        Assert.Equal("Made by the Beldavik team", Host.Get<Text>(intro, "m_creditsField").text);
        Host.Run(0.3f);
        // At 0.3 seconds the first 0.2-second fade has finished at full alpha.
        Assert.Equal(1f, image.color.a);
        Host.Run(0.5f);
        // At 0.8 seconds the main image is transparent again with the third slide set, while the
        // secondary image holds the second.
        Assert.Equal(0f, image.color.a);
        Assert.Same(slides[1], Host.Get<Image>(intro, "m_secondaryImage").sprite);
        Assert.Same(slides[2], image.sprite);

        m_stack.PushState("UICreditsMenu");
        ScrollRect view = Host.Get<ScrollRect>(credits, "m_scrollView");
        // The credits start at the top with vertical scrolling off and a top padding of 415.
        Assert.Equal((1f, false, 415), (view.verticalNormalizedPosition, view.vertical, Host.Get<VerticalLayoutGroup>(credits, "m_creditsLayout").padding.top));
        Host.Run(1f);
        // At 0.5 per second, one second moves the position from 1 to about 0.5, and the intro is
        // hidden beneath.
        Assert.InRange(view.verticalNormalizedPosition, 0.4f, 0.6f);
        Assert.False(Shown(intro));
        Host.Run(1.2f);
        // After 2.2 seconds the scroll has reached 0 and stopped there, vertical scrolling is on
        // and the padding is 20.
        Assert.Equal((0f, true, 20), (view.verticalNormalizedPosition, view.vertical, Host.Get<VerticalLayoutGroup>(credits, "m_creditsLayout").padding.top));
        // GoBack raises m_onGoBack, which is wired to PopState, so the intro shows again.
        credits.GoBack();
        Assert.True(Shown(intro) && !credits.IsOpen);

        Assert.Null(GameObject.Find("Main menu"));
        // MainMenu loads 2.9 to 4 seconds after the start, which matches the three-second theme.
        Assert.True(Host.RunUntil(() => GameObject.Find("Main menu") != null, 5f));
        Assert.InRange(Time.time - start, 2.9f, 4f);
    }

    /// <summary>Answers the next request to the listener with the status; gives the body posted.</summary>
    static Task<string> Answer(HttpListener listener, int status)
    {
        // Runs on a pool thread: it blocks until one request arrives, reads the whole body,
        // replies with the status and closes the response, and its result is the body.
        return Task.Run(() =>
        {
            HttpListenerContext context = listener.GetContext();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            context.Response.StatusCode = status;
            context.Response.Close();
            return body;
        });
    }

    [Fact]
    public void FeedbackRefusesABadAddressPostsTheFormRemembersTheAddressAndOffersARetry()
    {
        // Port 0 lets the system pick an unused port, which is read and released so the
        // HttpListener can take it under the /form/ prefix.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/form/";
        free.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        var settings = new GoogleFormsSettings();
        // The form URL lies under the listener's prefix, and the three field IDs name the email,
        // subject and content in the posted body.
        foreach (var (field, value) in new[] { ("m_formURL", url + "formResponse"), ("m_emailFieldID", "entry.1"), ("m_subjectFieldID", "entry.2"), ("m_contentFieldID", "entry.3") })
            Host.Set(settings, field, value);
        UIDialogBox box = null;
        UILoadingDialogBox loading = null;
        UIFeedbackMenu feedback = null;
        Menus("UIFeedbackMenu", () =>
        {
            box = Dialog();
            loading = LoadingBox();
            feedback = Menu<UIFeedbackMenu>("UIFeedbackMenu", MenuStackFlags.HideAndDontUpdate, "m_feedbackSettings", settings, "m_dialogBox", box, "m_loadingBox", loading);
            foreach (string field in new[] { "m_fromField", "m_subjectField", "m_contentField" }) Widget<InputField>(feedback, field);
        });
        InputField from = Host.Get<InputField>(feedback, "m_fromField"), subject = Host.Get<InputField>(feedback, "m_subjectField"),
            content = Host.Get<InputField>(feedback, "m_contentField");
        Func<string> message = () => Host.Get<Text>(box, "m_content").text;

        // An address without an at sign is refused before anything is posted.
        Host.Type(from, "ann.example.org");
        Host.Type(subject, "Bridge");
        Host.Type(content, "The bridge is gone.");
        feedback.SendFeedback();
        Assert.Equal("The email address you have entered is not valid!", message());
        Click(box, "m_okButton");
        Host.Type(from, "ann@example.org");
        // The answer task starts before the send so the request is taken when it arrives. The
        // loading box stays open until the web request finishes.
        Task<string> posted = Answer(listener, 200);
        feedback.SendFeedback();
        Assert.True(loading.IsOpen);
        Assert.True(Host.WaitForWeb(5f));
        Host.Step();
        Assert.False(loading.IsOpen);
        Assert.Equal("Your feedback has been sent! Thank you.", message());
        Assert.True(posted.Wait(5000));
        // The body is URL-encoded form data, so the at sign becomes %40 and spaces become +.
        Assert.Equal("entry.1=ann%40example.org&entry.2=Bridge&entry.3=The+bridge+is+gone.", posted.Result);
        // A successful send clears the subject and content but keeps the address.
        Assert.Equal(("", ""), (subject.text, content.text));
        Click(box, "m_okButton");

        Host.Type(subject, "Again");
        Host.Type(content, "Still gone.");
        // A 500 reply gives the failure message and keeps the typed text for a retry.
        posted = Answer(listener, 500);
        feedback.SendFeedback();
        Assert.True(Host.WaitForWeb(5f));
        Host.Step();
        Assert.Equal("Your feedback could not be sent! Please try again.", message());
        Assert.Equal(("Again", "Still gone."), (subject.text, content.text));
        Click(box, "m_okButton");
        // The address field is emptied and the menu is entered again, which fills the remembered
        // address back in.
        Host.Type(from, "");
        m_stack.ChangeState("UIFeedbackMenu");
        Assert.Equal("ann@example.org", from.text);
    }
}
