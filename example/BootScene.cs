// The start, the game's opening scenes as the build settings list them: the boot scene (the save system, the
// Google Play services, the scene manager with its loader and loading screen, the item database, the
// waystones, the music, all kept across loads; and the intro with its slides and theme), the loading screen's scene and the main
// menu (the home screen, the account screen that signs in to Google Play on the first start, the dialogs).
using System.Collections.Generic;
using Beldavik;
using Beldavik.Saving;
using Beldavik.SceneManagement;
using Beldavik.UI;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using static Program;

/// <summary>
/// Registers with the host the loading assets, the store's product ids and three scenes, Loading,
/// Boot and MainMenu, whose bodies are handed over as lambdas.
/// </summary>
public static class BootScene
{
    /// <summary>
    /// The tips, screen and loader are built once, before the scene lambdas, so the Boot lambda can
    /// capture the loader prefab by variable.
    /// </summary>
    public static void Register()
    {
        var tips = Asset<SceneLoaderTips>("m_tips", new[] { "Waystones you touch take you back to them: fast travel." });
        var screen = Host.Prefab("LoadingScreen", go =>
        {
            go.AddComponent<Text>();
            // The child is named "Bar" because the loader's m_loadingBarPath names that path;
            // renaming one without the other breaks the link.
            Child(go, "Bar", Vector3.zero).AddComponent<Image>();
        });
        // m_loadingScreenScene is "Loading", the empty scene registered below; the screen's
        // turn-off delay is 1 second.
        var loader = Host.Prefab("SceneLoader", go => Add<Beldavik.SceneManagement.SceneLoader>(go, "m_loadingScreenPrefab", screen,
            "m_loadingScreenScene", "Loading", "m_loadingBarPath", "Bar", "loadingTips", tips, "m_turnOffDelay", 1f));
        // Ids for the ranger and mage classes and three gem packs, stored under
        // "Data/online_product_id", the key any lookup must use.
        Host.RegisterResource("Data/online_product_id", Asset<OnlineProductID>("m_rangerClassID", "class.ranger", "m_mageClassID", "class.mage",
            "m_smallGemPackID", "gems.small", "m_mediumGemPackID", "gems.medium", "m_largeGemPackID", "gems.large"));

        // An empty body: "Loading" only has to exist under the name the loader is given.
        Host.RegisterScene("Loading", () => { });
        Host.RegisterScene("Boot", () =>
        {
            var boot = new GameObject("Boot");
            // At most 3 auto saves and 3 quick saves.
            Add<SaveSystem>(boot, "m_maxAutoSaves", 3, "m_maxQuickSaves", 3);
            Add<Beldavik.SceneManagement.SceneManager>(boot, "m_sceneLoaderPrefab", loader);
            boot.AddComponent<GooglePlayService>();
            // Both databases take fresh assets from LevelScene, which builds them anew on each
            // call of Items and Waystones.
            Add<ItemDatabase>(boot, "m_databaseAsset", LevelScene.Items());
            Add<Beldavik.SceneManagement.FastTravelDatabase>(boot, "m_database", LevelScene.Waystones());
            // Playlist names are looked up by string: "Menu" by the controller below,
            // "Exploration" and "Combat" by the vale's CombatMusic, "Camp" by the camp's sequence.
            Add<MasterAudio>(Child(boot, "MasterAudio", Vector3.zero), "m_musicPlaylists", new List<Playlist>
            {
                new Playlist { playlistName = "Menu", songs = { Host.NewAudioClip("Beldavik Theme", 120f) } },
                new Playlist { playlistName = "Exploration", songs = { Host.NewAudioClip("Meadows", 90f), Host.NewAudioClip("Forest", 90f) } },
                new Playlist { playlistName = "Camp", songs = { Host.NewAudioClip("Campfire", 60f) } },
                new Playlist { playlistName = "Combat", songs = { Host.NewAudioClip("Clash", 60f), Host.NewAudioClip("Duel", 60f) } },
            });
            Add<PlaylistController>(Child(boot, "playlist_controller", Vector3.zero), "m_startPlaylistName", "Menu");

            // The intro: its slides fade in turn while its theme plays, then it loads the main menu.
            var states = new List<MenuState>();
            // The start state's id must equal the id given to Menu on the next line.
            var stack = Add<MenuStateMachine>(new GameObject("Intro"), "m_startState", "UIIntroMenu");
            // Three slides with 0.5 s between images and 0.2 s fades; m_nextScene must match the
            // name the main menu is registered under.
            var intro = Menu<UIIntroMenu>(stack, states, "UIIntroMenu", "m_audioClip", Host.NewAudioClip("Intro theme", 2f), "m_delayBetweenImages", 0.5f,
                "fadeDuration", 0.2f, "m_nextScene", "MainMenu", "m_creditsContent", Host.NewTextAsset("Credits", "A game by the Beldavik team"),
                "m_images", new List<Sprite> { Slide("Valley"), Slide("Castle"), Slide("Dragon") });
            intro.gameObject.AddComponent<AudioSource>();
            var image = Widget<Image>(intro, "Slide");
            // The first image starts on a fourth sprite, "Village", which is not in m_images.
            image.sprite = Slide("Village");
            Set(intro, "m_image", image, "m_secondaryImage", Widget<Image>(intro, "Next slide"), "m_creditsField", Widget<Text>(intro, "Credits"),
                "m_scrollView", Widget<ScrollRect>(intro, "View"), "m_creditsLayout", Widget<VerticalLayoutGroup>(intro, "Layout"),
                "m_creditsFitter", Widget<ContentSizeFitter>(intro, "Fitter"));
            // Menu appends each state to the list, and the array is built here after the last Menu
            // call, so a state made later would not be in the machine.
            Host.Set(stack, "m_states", states.ToArray());
        });

        Host.RegisterScene("MainMenu", () =>
        {
            var states = new List<MenuState>();
            var stack = Add<MenuStateMachine>(new GameObject("Menus"), "m_startState", "UIMainMenuHome");
            // The dialog and loading boxes use DrawOnly; the home and account screens use
            // HideAndDontUpdate.
            var dialog = Wire(Menu<UIDialogBox>(stack, states, "UIDialogBox", "m_stateMachine", stack, "m_stackFlags", MenuStackFlags.DrawOnly));
            var loading = Wire(Menu<UILoadingDialogBox>(stack, states, "UILoadingDialogBox", "m_stateMachine", stack, "m_stackFlags", MenuStackFlags.DrawOnly));
            // m_characterCreationScene names "Vale", a scene LevelScene registers.
            var home = Menu<UIMainMenuHome>(stack, states, "UIMainMenuHome", "m_dialogueBox", dialog, "m_characterCreationScene", "Vale",
                "m_stackFlags", MenuStackFlags.HideAndDontUpdate);
            // m_rootPanel exists only once Menu has set it, so this lookup must follow the Menu
            // call.
            Transform panel = Host.Get<GameObject>(home, "m_rootPanel").transform;
            // The continue button's GameObject, not its Button, is stored.
            Set(home, "m_continueButton", Button(panel, "Continue", home, "ContinueLastGame").gameObject);
            Button(panel, "New game", home, "StartNewGame");
            Button(panel, "Account", home, "ShowAccountScreen");
            Button(panel, "Quit", home, "Quit");
            var account = Wire(Menu<UIAccountMenu>(stack, states, "UIAccountMenu", "m_stateMachine", stack, "m_dialogBox", dialog, "m_loadingBox", loading,
                "m_stackFlags", MenuStackFlags.HideAndDontUpdate));
            // Screen changes go through the stack: the home's account event pushes the account
            // menu, its main-screen event changes back to home, and its back event pops.
            Host.AddPersistentListener(Host.Get<UnityEngine.Events.UnityEvent>(home, "m_onShowAccountScreen"), stack, "PushState", "UIAccountMenu");
            Host.AddPersistentListener(Host.Get<UnityEngine.Events.UnityEvent>(account, "m_onShowMainScreen"), stack, "ChangeState", "UIMainMenuHome");
            Host.AddPersistentListener(Host.Get<UnityEngine.Events.UnityEvent>(account, "m_onGoBack"), stack, "PopState");
            Host.Set(stack, "m_states", states.ToArray());
        });
    }

    /// <summary>A menu state of the stack with its root panel.</summary>
    static T Menu<T>(MenuStateMachine stack, List<MenuState> states, string id, params object[] fields) where T : MenuState
    {
        var go = Child(stack.gameObject, id, Vector3.zero);
        var state = Add<T>(go, fields);
        // m_id and m_rootPanel are set after the caller's fields, so a caller passing either has
        // it overwritten.
        Set(state, "m_id", id, "m_rootPanel", Child(go, id + " panel", Vector3.zero));
        // The caller must hand the filled list to the machine's m_states afterward.
        states.Add(state);
        return state;
    }

    static T Widget<T>(MenuState state, string name) where T : Component
    {
        // The widget goes under the state's root panel, so Menu must already have run for that
        // state.
        return Child(Host.Get<GameObject>(state, "m_rootPanel"), name, Vector3.zero).AddComponent<T>();
    }

    static Sprite Slide(string name)
    {
        // A blank 16×9 texture with a sprite covering all of it, pivot at its corner; the name is
        // all that tells the slides apart.
        var sprite = Sprite.Create(new Texture2D(16, 9), new Rect(0, 0, 16, 9), Vector2.zero);
        sprite.name = name;
        return sprite;
    }
}
