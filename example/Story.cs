// The start, the player's part: the touches a player makes, frame by frame, on the game's own controls (the
// SimulateInput component's fields, as its inspector would set them, and clicks on the menus' and the HUD's
// buttons), and what the host sees the game do, printed as it happens from the game's events and state.
using System;
using System.Linq;
using Beldavik;
using Beldavik.Saving;
using Beldavik.SceneManagement;
using Beldavik.UI;
using DarkTonic.MasterAudio;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using static Program;
using Object = UnityEngine.Object;

public static class Story
{
    static string s_scene, s_playlist, s_prompt, s_notification, s_tracker = "";
    static Action s_watch;
    static float s_shake;

    // ---------------------------------------------------------------------------------------------------- the host's eyes

    /// <summary>Runs one frame and looks at what changed on the screen: the scene, the music, the prompt, a
    /// notification, the quest tracker, and what the current chapter watches.</summary>
    static void Frame()
    {
        Host.Step();
        string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        if (scene != s_scene) Say("Scene loaded: " + (s_scene = scene));
        var music = Object.FindObjectOfType<PlaylistController>();
        if (music != null && music.PlaylistName + music.CurrentSong?.name != s_playlist)
        {
            s_playlist = music.PlaylistName + music.CurrentSong?.name;
            Say($"Music: {music.PlaylistName}, '{music.CurrentSong?.name}'");
        }
        if (UIInterface.Instance != null && UIInterface.Instance.gameObject.activeInHierarchy)
        {
            var prompt = Host.Get<GameObject>(UIInterface.Instance, "m_interactPrompt");
            string text = prompt.activeInHierarchy ? Host.Get<Text>(UIInterface.Instance, "m_interactMessage").text : null;
            if (text != s_prompt && (s_prompt = text) != null) Say($"Prompt: \"{text}\"");
            Text note = Host.Get<Text>(UIInterface.Instance, "m_notification");
            text = note.gameObject.activeInHierarchy ? note.text : null;
            if (text != s_notification && !string.IsNullOrEmpty(s_notification = text)) Say($"HUD: \"{text}\"");
            text = Host.Get<Text>(UIInterface.Instance.QuestTracker, "m_text").text.Replace("\n", " / ");
            if (text != s_tracker) Say(text == "" ? "Quest tracker: empty" : $"Quest tracker: \"{text}\"");
            s_tracker = text;
        }
        if (s_watch != null) s_watch();
    }

    /// <summary>Runs frames until the condition holds (or the seconds are over); tells whether it held.</summary>
    static bool Until(Func<bool> condition, float seconds)
    {
        for (float t = 0f; t < seconds; t += 1f / 30f)
        {
            if (condition()) return true;
            Frame();
        }
        return condition();
    }

    static void Wait(float seconds) { Until(() => false, seconds); }

    static GameObject Find(string name) { return GameObject.Find(name); }

    static void Click(string name)
    {
        Host.Click(Find(name));
        Frame();
    }

    // ---------------------------------------------------------------------------------------------------- the touches

    static SimulateInput Touch { get { return Object.FindObjectOfType<SimulateInput>(); } }

    /// <summary>Leans the stick until the condition holds, then lets it go.</summary>
    static void Walk(Vector2 stick, Func<bool> until, float seconds = 20f)
    {
        Touch.MoveInput = stick;
        Until(until, seconds);
        Touch.MoveInput = Vector2.zero;
        Frame();
    }

    static void Tap(Action<SimulateInput> touch)
    {
        touch(Touch);
        Frame();
    }

    static readonly Vector2 Forward = new Vector2(0f, 1f), Back = new Vector2(0f, -1f), Right = new Vector2(1f, 0f), Left = new Vector2(-1f, 0f);

    static PlayerController Player { get { return PlayerController.GetInstance(); } }

    static Vector3 Position { get { return Player.transform.position; } }

    // ---------------------------------------------------------------------------------------------------- the story

    public static void Play()
    {
        Opening();
        Level();
    }

    static void Opening()
    {
        Console.WriteLine("== The boot scene, the intro and the main menu ==");
        Frame();
        Say($"Boot: save system (profiles {SaveSystem.SaveGameManager.CharacterProfileCount}, saves {SaveSystem.SaveGameManager.SaveGameCount}), " +
            $"item database: {ItemDatabase.GetEquipable(1).displayName}, {ItemDatabase.GetEquipable(2).displayName}, {ItemDatabase.GetUsable(2).displayName}...");
        Image slide = Find("Slide").GetComponent<Image>();
        Sprite shown = null;
        Until(() =>
        {
            if (slide != null && slide.color.a > 0.99f && slide.sprite != shown) Say($"Intro: slide '{(shown = slide.sprite).name}' shown, its theme playing");
            return s_scene == "MainMenu";
        }, 15f);

        // The first start signs in to Google Play by itself: the account screen's dialog tells the result.
        var dialog = Object.FindObjectOfType<UIDialogBox>();
        Until(() => dialog.IsOpen, 5f);
        Say($"Main menu, account screen: \"{Host.Get<Text>(dialog, "m_content").text}\" (signed in {GooglePlayService.IsConnected}, " +
            $"cloud storage {SaveSystem.CloudStorage.IsAvailable})");
        Click("m_okButton");
        Say($"Main menu: continue {(Find("Continue") != null ? "offered" : "hidden")}; the player touches New game");
        Click("New game");

        // The loading screen: a tip and the bar, then the vale, where the player arrives hidden and locked while it settles.
        GameObject screen = Find("LoadingScreen(Clone)");
        Say($"Loading screen: tip \"{screen.GetComponent<Text>().text}\"");
        Image bar = screen.GetComponentInChildren<Image>();
        float fill = -1f;
        Until(() =>
        {
            if (bar != null && bar.fillAmount != fill) Say($"Loading {(fill = bar.fillAmount) * 100f:0}%");
            return PlayerController.Exists;
        }, 10f);
        Frame();
        Say($"The player arrives at {Position}: controllable {Player.IsControllable}, HUD shown {Player.UI.activeSelf}");
        Until(() => Player.IsControllable, 5f);
        Say($"The vale has settled: controllable, HUD alpha {Player.UI.GetComponent<CanvasGroup>().alpha:0.00}, bars at y {((RectTransform)Find("Bars").transform).anchoredPosition.y:0}");
        Wait(0.6f);
        Say($"HUD faded in (alpha {Player.UI.GetComponent<CanvasGroup>().alpha:0.00}), bars slid up to y {((RectTransform)Find("Bars").transform).anchoredPosition.y:0}");
        Wait(1f);
        Say($"The title '{Find("Title").GetComponent<Text>().text}' has faded out (alpha {Find("Title").GetComponent<CanvasGroup>().alpha:0.00})");
    }

    static void Level()
    {
        Console.WriteLine("== The vale ==");
        Watch();
        // The level's props: the fence its builder laid, the carts its spawner dropped on the ground.
        Say($"Props: the fence builder laid {string.Join(", ", Find("Fence").GetComponentsInChildren<Transform>().Skip(1).GroupBy(t => t.name.Replace("(Clone)", "")).Select(g => g.Count() + " " + g.Key))}; " +
            $"carts on the ground at {string.Join(", ", Object.FindObjectsOfType<FastSpawnObject>().Where(c => c.gameObject.activeInHierarchy).Select(c => c.transform.position))}");
        // As the debug console's window (not among the game's files) runs a typed line.
        DebugConsole.Execute("camera.setViewDistance(300)");
        Say($"Debug console: camera.setViewDistance(300): the camera sees {Camera.main.farClipPlane} m");
        Until(() => Player.Inventory.HasUsableItem(0), 2f);
        PlayerClassManager classes = Player.GetComponent<PlayerClassManager>();
        Say($"Start kit: {Player.Inventory.GetNumberOfItems(ItemType.Usable, 0)} health potions, the warrior holds " +
            string.Join(" and ", classes.Warrior.weaponModels.Select(m => m.name).Concat(new[] { classes.Warrior.shieldModel.name })) +
            $", the ranger a {classes.Ranger.weaponModels[0].name}, the mage a {classes.Mage.weaponModels[0].name}; mount {classes.Warrior.mount.displayName}; " +
            $"skills {string.Join(", ", classes.Warrior.skills.Where(k => k != null).Select(k => k.AnimationTrigger))}");
        Click("Avatar");
        Say($"Avatar button: still the {classes.CurrentClass.Type}: the ranger and the mage are sold classes and the store answers unpaid");

        // The hunter's camp: walking in gives the quest; the two herbs are gathered at the prompt.
        for (int i = 0; i < 2; i++)
        {
            Walk(Forward, () => s_prompt == "Harvest");
            Tap(t => t.Interact = true);
        }
        Say($"Herbs gathered: herbsGathered = {DialogueLua.GetVariable("herbsGathered").AsInt}, quest {QuestLog.GetQuestState("Herbs")}");

        // The training dummy: the attack button until it falls; it gives XP and stands up again.
        Character dummy = Find("Training Dummy").GetComponent<Character>();
        Walk(Forward, () => Position.z > dummy.transform.position.z - 1.7f);
        Fight(dummy);
        Until(() => dummy.Health > 0, 6f);
        Say($"The dummy stands up again ({dummy.Health}/{dummy.Stats.MaxHealth})");

        // The chest beside the road: its screen, take all, close.
        Walk(Forward, () => Position.z > 26f);
        Walk(Right, () => s_prompt == "Search");
        Tap(t => t.Interact = true);
        Until(() => Object.FindObjectOfType<UIItemContainerScreen>() != null, 2f);
        Say("The chest's screen is open");
        Click("Take all");
        Click("Close");
        Say($"Taken: crypt key {Player.Inventory.HasUsableItem(3)}, health potions {Player.Inventory.GetNumberOfItems(ItemType.Usable, 0)}");
        Walk(Left, () => Position.x < 0.05f);

        // The bandits' camp: the swordsman comes at the player, the archer and the mage shoot from behind him.
        Character bandit = Find("Bandit").GetComponent<Character>();
        Walk(Forward, () => Vector3.Distance(bandit.transform.position, Position) < 6f);
        Until(() => Vector3.Distance(bandit.transform.position, Position) < 1.9f, 5f);
        Skill(0, bandit);
        Fight(bandit);
        Wait(0.5f);
        ItemContainer bag = Object.FindObjectsOfType<ItemContainer>().FirstOrDefault(c => c.name.StartsWith("LootBag"));
        if (bag != null) Say($"The bandit leaves a loot bag holding {bag.Pages[0].items[0].stackSize} {ItemDatabase.GetUsable(bag.Pages[0].items[0].id).displayName}; gold {Player.Inventory.Gold}");
        Character archer = Find("Archer").GetComponent<Character>(), mage = Find("Mage").GetComponent<Character>();
        Walk(Forward, () => Position.z > archer.transform.position.z - 1.5f);
        Walk(Right, () => Position.x > archer.transform.position.x - 0.3f);
        Skill(1, archer);
        Fight(archer);
        Walk(Left, () => Position.x < mage.transform.position.x - 0.3f);
        Fight(mage);
        Walk(Right, () => Position.x > -0.05f);

        // A deer grazes beyond the camp: it flees from the blow that hurts it, then comes back to graze.
        Character deer = Find("Deer").GetComponent<Character>();
        Walk(Forward, () => Vector3.Distance(deer.transform.position, Position) < 1.8f);
        Click("Attack");
        Wait(0.5f);
        Vector3 hit = deer.transform.position;
        float fled = 0f;
        Until(() => (fled = Mathf.Max(fled, Vector3.Distance(hit, deer.transform.position))) > 1f && Vector3.Distance(deer.transform.position, Position) < 2f, 15f);
        Say($"The deer fled {fled:0} m from the player and came back to graze");
        Fight(deer);
        Wait(3.5f);
        Say($"The deer's body dissolves: {(deer == null || !deer.gameObject.activeInHierarchy ? "gone" : "still there")}");

        // The crypt's door: locked, and the chest's key opens it.
        Walk(Forward, () => s_prompt == "Unlock");
        Tap(t => t.Interact = true);
        Until(() => s_prompt == "Close", 3f);
        Say($"The crypt's door is open; the key is used up: {!Player.Inventory.HasUsableItem(3)}");

        // The merchant's stall: his screen opens; the iron helmet is bought with the bandit's gold; leaving saves.
        Walk(Forward, () => Object.FindObjectOfType<UIItemShopScreen>() != null);
        UIItemShopScreen shop = Object.FindObjectOfType<UIItemShopScreen>();
        UIItemShopSlot[] offers = Host.Get<UIItemShopSlot[]>(shop, "m_slots");
        Say($"The merchant's shop opens: {string.Join(", ", offers.Where(o => o.gameObject.activeSelf && Host.Get<Text>(o, "m_itemPrice").text != "").Select(o => Host.Get<Text>(o, "m_itemPrice").text + " gold"))}; the player has {Player.Inventory.Gold} gold");
        Host.Click(offers[0].gameObject);
        Click("Transaction");
        Say($"Bought the iron helmet: {Player.Inventory.GetNumberOfItems(ItemType.Equipable, 7)} in the bag, {Player.Inventory.Gold} gold left");
        Click("Close");

        // A save from the pause menu's save screen: the empty slot, the save button, a name for it.
        Click("Pause");
        Click("Save");
        Host.Click(Object.FindObjectsOfType<UISaveGameEntry>().First(e => e.gameObject.activeInHierarchy).gameObject);
        Click("Save game");
        var naming = Object.FindObjectOfType<UISaveNamePopup>();
        Host.Type(Host.Get<InputField>(naming, "m_inputField"), "At the merchant's");
        Host.Click(Host.Get<Button>(naming, "m_acceptButton").gameObject);
        Frame();
        Beldavik.Saving.SaveGame save = SaveSystem.SaveGameManager.GetNewestSaveGame();
        Say($"Saved: '{save.Title}' ({save.Type}) in {save.SceneName}, level {Player.Character.Level}, XP {Player.Character.Experience}, {Player.Inventory.Gold} gold");
        Click("Back");
        Click("Resume");
        Ride();
        Travel();
    }

    /// <summary>The horse: summoned with the equipped mount, mounted at the prompt, ridden through the river to the waystone.</summary>
    static void Ride()
    {
        Console.WriteLine("== The horse ==");
        Walk(Forward, () => Position.z > 84f);
        PlayerClass warrior = Player.CurrentClass;
        // As the mount's button (not among the game's files) summons it.
        HorseController horse = HorseManager.SummonHorse(warrior.mount.mountPrefabPath);
        Until(() => horse.IsActive && horse.RootTransform.position != Vector3.zero, 2f);
        Say($"The player calls the {warrior.mount.displayName}: it appears at {horse.RootTransform.position} and comes to the player");
        Until(() => horse.State == HorseState.Idle, 10f);
        Say($"The horse waits at {horse.RootTransform.position}");
        Player.HorseMounted += () => Say($"The player mounts from the {horse.MountingDirection} side");
        Player.HorseDismounted += () => Say($"The player gets off at {Position}");
        horse.SwimStarted += () => Say($"The horse swims at {horse.RootTransform.position}");
        horse.SwimEnded += () => Say($"The horse is back on its feet at {horse.RootTransform.position}");
        Walk(horse.RootTransform.position.z < Position.z ? Back : Forward, () => s_prompt == "Mount");
        Tap(t => t.Interact = true);

        Touch.MoveInput = Forward;
        Wait(1f);
        Vector3 from = horse.RootTransform.position;
        Wait(1f);
        Say($"The stick forward: the horse walks {Vector3.Distance(from, horse.RootTransform.position):0.0} m in a second");
        Click("Gallop");
        Wait(0.2f);
        Click("Gallop");
        from = horse.RootTransform.position;
        Wait(1f);
        Say($"The gallop button twice (trot, gallop): {Vector3.Distance(from, horse.RootTransform.position):0.0} m in a second");
        Until(() => horse.IsSwimming, 20f);
        Frame();
        Say($"Buttons while it swims: gallop {(Find("Gallop") != null ? "shown" : "hidden")}, dismount {(Find("Dismount") != null ? "shown" : "hidden")}");
        Until(() => !horse.IsSwimming, 30f);
        Until(() => horse.RootTransform.position.z > 118f, 10f);
        Click("Gallop");
        Wait(0.2f);
        Click("Gallop");
        Tap(t => t.Jump = true);
        float top = 0f;
        for (int i = 0; i < 20; i++) { Frame(); top = Mathf.Max(top, horse.RootTransform.position.y); }
        Say($"The jump button: the horse jumps {top:0.00} m high");
        Touch.MoveInput = Vector2.zero;
        Wait(1f);
        Click("Dismount");
        Wait(0.5f);

        // The waystone beyond the river: the player touching it unlocks fast travel to it.
        FastTravelPoint stone = FastTravelDatabase.GetFastTravelPointsByGroup(0).First(p => p.ID == 1);
        Walk(Forward, () => stone.IsUnlocked, 10f);
        Say($"The player touches the vale's waystone at {Position}: fast travel to it {(stone.IsUnlocked ? "unlocked" : "still locked")}");
        Transform crystal = Find("Crystal").transform;
        Say($"Its crystal floats at {crystal.position.y:0.00} m, turned {crystal.eulerAngles.y:0}°, scaled {crystal.localScale.x:0.00}");
    }

    /// <summary>Fast travel to the harbour, back to the main menu, the saved game continued, and the game quit.</summary>
    static void Travel()
    {
        Console.WriteLine("== Fast travel, the main menu, a load ==");
        FastTravelPoint harbour = FastTravelDatabase.GetFastTravelPointsByGroup(0).First(p => p.ID == 2);
        // As the map screen's waystone (not among the game's files) starts the travel.
        Say($"Fast travel to the {harbour.SceneName}: {(PlayerController.FastTravel(harbour) ? "started" : "refused")}");
        Until(() => s_scene == harbour.SceneName && PlayerController.Exists && Player.IsControllable, 10f);
        Say($"In the {s_scene} at {Position}: level {Player.Character.Level}, XP {Player.Character.Experience}, {Player.Inventory.Gold} gold, " +
            $"helmet {Player.Inventory.GetNumberOfItems(ItemType.Equipable, 7)}");

        Click("Pause");
        Click("Main menu");
        Until(() => s_scene == "MainMenu" && Find("Continue") != null, 10f);
        Say($"Main menu: continue offered ({SaveSystem.SaveGameManager.SaveGameCount} saves); the player touches Continue");
        Click("Continue");
        Until(() => s_scene == "Vale" && PlayerController.Exists && Player.IsControllable, 10f);
        Say($"The save is loaded: in the {s_scene} at {Position}, level {Player.Character.Level}, XP {Player.Character.Experience}, {Player.Inventory.Gold} gold, " +
            $"helmet {Player.Inventory.GetNumberOfItems(ItemType.Equipable, 7)}, quest {QuestLog.GetQuestState("Herbs")}");

        if (Object.FindObjectOfType<UIItemShopScreen>() != null)
        {
            Say("The player stands at the merchant's stall again: his shop opens; the player closes it");
            Click("Close");
        }
        Click("Pause");
        Click("Main menu");
        Until(() => s_scene == "MainMenu" && Find("Quit") != null, 10f);
        Click("Quit");
        Say($"Quit from the main menu: the game has asked to close ({Host.QuitRequested})");
    }

    /// <summary>Touches a skill's button (SimulateInput's skill) and prints what it did.</summary>
    static void Skill(int id, Character enemy)
    {
        PlayerClass warrior = Player.CurrentClass;
        Skill skill = global::SkillDatabase.GetSkill(warrior.Type, id);
        int energy = warrior.Energy;
        Tap(t => { t.SkillID = id; t.UseSkill = true; });
        Say($"The player touches {skill.AnimationTrigger}: energy {energy} -> {warrior.Energy}, cooling down {skill.Cooldown:0.0} s");
        Transform camera = Camera.main.transform;
        Vector3 rest = camera.localPosition;
        s_shake = 0f;
        s_watch = () => s_shake = Mathf.Max(s_shake, Vector3.Distance(rest, camera.localPosition));
        Wait(1.3f);
        s_watch = null;
        Animator animator = enemy.GetComponent<Animator>();
        if (animator.GetBool("IsStunned")) Say($"The {enemy.name} is stunned");
        Tap(t => { t.SkillID = id; t.UseSkill = true; });
        if (s_shake > 0.001f) Say($"The camera shakes ({s_shake:0.000} m)");
        Say($"{skill.AnimationTrigger} again: {(skill.Cooldown > 0f ? "refused, it cools down" : "used")} ({skill.Cooldown:0.0} s left)");
    }

    static void Watch()
    {
        Player.Character.DamageTaken += (attacker, amount) => Say($"{Name(attacker)} hits the player for {amount}: health {Player.Character.Health}");
        Player.Character.XPChanged += c => Say($"XP {c.Experience}: level {Player.Character.Level} (next at {c.NextLevelExperience})");
        var combat = Player.GetComponent<PlayerCombatController>();
        combat.CombatStarted += () => Say("Combat starts: " + Name(combat.CurrentTarget));
        combat.CombatEnded += () => Say("Combat ends");
        foreach (Character c in Object.FindObjectsOfType<Character>())
        {
            if (c == Player.Character) continue;
            Character who = c;
            who.DamageTaken += (attacker, amount) => Say($"{Name(attacker)} hits the {who.name} for {amount}{(who.IsBlocking ? " (blocked)" : "")}: health {who.Health}");
            who.HealthDepleted += x => Say($"The {who.name} falls");
        }
        Host.LogWritten += (type, line) => { if (line.Contains("Alert:")) Say("Alert: " + line.Substring(line.IndexOf("Alert:") + 7)); };
    }

    static string Name(Character c) { return c == null ? "Something" : c == Player.Character ? "The player" : "The " + c.name; }

    /// <summary>Touches the attack button while the enemy stands, as it comes within the sword's reach.</summary>
    static void Fight(Character enemy)
    {
        for (int i = 0; i < 60 && enemy.Health > 0 && Player.Character.Health > 0; i++)
        {
            if (Vector3.Distance(enemy.transform.position, Position) < 2f) Click("Attack");
            Wait(0.7f);
        }
    }
}
