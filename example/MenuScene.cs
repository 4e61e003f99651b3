// The start, menus: the intro fades its slides while its music plays, then the main menu comes; a click on "New
// game" (asking first when saves exist) starts a new session and the scene manager loads the level.
using System;
using System.Collections.Generic;
using Beldavik.Saving;
using Beldavik.SceneManagement;
using Beldavik.UI;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class MenuScene
{
    /// <summary>A menu stack starting at the state, which gets its root panel; more states may be added to it.</summary>
    static T Menu<T>(string id, List<MenuState> states, params object[] fields) where T : MenuState
    {
        var go = new GameObject(id);
        var panel = new GameObject(id + " panel");
        panel.transform.SetParent(go.transform);
        var state = Add<T>(go, fields);
        Host.Set(state, "m_id", id);
        Host.Set(state, "m_rootPanel", panel);
        states.Add(state);
        return state;
    }

    static T Widget<T>(MenuState state, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(Host.Get<GameObject>(state, "m_rootPanel").transform);
        return go.AddComponent<T>();
    }

    static void Say(string text) { Console.WriteLine($"[{Time.time:0.00}s] {text}"); }

    public static void Run()
    {
        Console.WriteLine("== Intro, main menu and a new game ==");
        var screen = Host.Prefab("LoadingScreen", go =>
        {
            go.AddComponent<Text>();
            new GameObject("Bar").AddComponent<Image>().transform.SetParent(go.transform);
        });
        var loader = Host.Prefab("SceneLoader", go => Add<SceneLoader>(go, "m_loadingScreenPrefab", screen, "m_loadingScreenScene", "Loading",
            "m_loadingBarPath", "Bar", "loadingTips", ScriptableObject.CreateInstance<SceneLoaderTips>(), "m_turnOffDelay", 0.5f));
        Host.RegisterScene("Loading", () => Say("Loading screen"));
        Host.RegisterScene("Intro", () =>
        {
            var states = new List<MenuState>();
            var stack = Add<MenuStateMachine>(new GameObject("Menus"), "m_startState", "UIIntroMenu");
            var intro = Menu<UIIntroMenu>("UIIntroMenu", states, "m_audioClip", Host.NewAudioClip("Intro theme", 2f), "m_delayBetweenImages", 0.5f,
                "fadeDuration", 0.2f, "m_nextScene", "MainMenu", "m_creditsContent", Host.NewTextAsset("Credits", "A game by the Beldavik team"),
                "m_images", new List<Sprite> { Slide("Valley"), Slide("Castle"), Slide("Dragon") });
            var first = Widget<Image>(intro, "Slide");
            first.sprite = Slide("Village");
            intro.gameObject.AddComponent<AudioSource>();
            foreach (var (field, widget) in new (string, Component)[] { ("m_image", first), ("m_secondaryImage", Widget<Image>(intro, "Next slide")),
                ("m_creditsField", Widget<Text>(intro, "Credits")), ("m_scrollView", Widget<ScrollRect>(intro, "View")),
                ("m_creditsLayout", Widget<VerticalLayoutGroup>(intro, "Layout")), ("m_creditsFitter", Widget<ContentSizeFitter>(intro, "Fitter")) })
                Host.Set(intro, field, widget);
            Host.Set(stack, "m_states", states.ToArray());
        });
        Host.RegisterScene("MainMenu", () =>
        {
            var states = new List<MenuState>();
            var stack = Add<MenuStateMachine>(new GameObject("Menus"), "m_startState", "UIMainMenuHome");
            var box = Menu<UIDialogBox>("UIDialogBox", states, "m_stateMachine", stack, "m_stackFlags", MenuStackFlags.DrawOnly);
            foreach (string button in new[] { "m_acceptButton", "m_declineButton", "m_okButton" }) Host.Set(box, button, Widget<Button>(box, button));
            Host.Set(box, "m_content", Widget<Text>(box, "Message"));
            var home = Menu<UIMainMenuHome>("UIMainMenuHome", states, "m_dialogueBox", box, "m_characterCreationScene", "Village",
                "m_stackFlags", MenuStackFlags.HideAndDontUpdate);
            Host.Set(home, "m_continueButton", Widget<Button>(home, "Continue").gameObject);
            Host.AddPersistentListener(Widget<Button>(home, "New game").onClick, home, "StartNewGame");
            Host.Set(stack, "m_states", states.ToArray());
        });
        Host.RegisterScene("Village", () =>
        {
            var stats = new CharacterStats();
            stats.Reset();
            stats.MaxHealth = 100;
            Add<PlayerCharacter>(new GameObject("Player"), "m_stats", stats).gameObject.AddComponent<PlayerController>();
        });
        Host.Load(() =>
        {
            var boot = new GameObject("Boot");
            Add<SaveSystem>(boot);
            Add<Beldavik.SceneManagement.SceneManager>(boot, "m_sceneLoaderPrefab", loader, "m_dontDestroyOnLoad", true);
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("Intro");
        Host.Step();

        Image slide = GameObject.Find("Slide").GetComponent<Image>();
        Sprite shown = null;
        Host.RunUntil(() =>
        {
            if (slide != null && slide.color.a > 0.99f && slide.sprite != shown)
            {
                shown = slide.sprite;
                Say($"Intro: slide {shown.name} shown, the theme playing");
            }
            return GameObject.Find("UIMainMenuHome") != null;
        }, 10f);
        Say($"Main menu, {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}: continue "
            + (GameObject.Find("Continue").activeSelf ? "offered" : "hidden") + $" ({SaveSystem.SaveGameManager.SaveGameCount} saves)");
        Host.Click(GameObject.Find("New game"));
        Say("Clicked New game");
        if (GameObject.Find("Message") != null)
        {
            Say("Dialog: " + GameObject.Find("Message").GetComponent<Text>().text);
            Host.Click(GameObject.Find("m_acceptButton"));
            Say("Accepted");
        }
        Host.RunUntil(() => GameObject.Find("Player") != null && !SaveSystem.IsLoadingGame, 10f);
        Host.Run(1f);
        Say($"Level {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name} reached: the player is there, level "
            + GameObject.Find("Player").GetComponent<PlayerCharacter>().Level + $", profile {SaveSystem.SaveGameManager.CurrentProfile.Title}");
        Host.Reset();
    }

    static Sprite Slide(string name)
    {
        var sprite = Sprite.Create(new Texture2D(16, 9), new Rect(0, 0, 16, 9), Vector2.zero);
        sprite.name = name;
        return sprite;
    }
}
