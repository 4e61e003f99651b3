/*
 * Checks horse summoning, mounting, riding, swimming and despawning, the mobile touch buttons, the
 * player's motor, IK and water effects, and the fly camera, in scenes that World builds. Horse
 * tests register the prefab with HorsePrefab before Host.Load so that summoning by HORSE finds it,
 * then drive input through MobileInputAdapter and the UI buttons and run simulated time until the
 * expected state appears. World's builder stores the player, its class manager, its animator and
 * the interact prompt in instance fields that the asserts then read. Host.ThrowExceptions is on
 * for each test and switched off again, with the floor height reset, when xUnit disposes the
 * instance.
 */
using System;
using System.Collections.Generic;
using Beldavik.Saving;
using Beldavik.UI;
using Beldavik.UI.Mobile;
using RAIN.Action;
using RAIN.BehaviorTrees;
using RAIN.Core;
using RAIN.Representation;
using TeamUtility.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HorseInputTests : SceneTest
{
    /// <summary>
    /// The resource path under which HorsePrefab registers the horse and that every summon asks
    /// for.
    /// </summary>
    const string HORSE = "Horses/Brown";

    PlayerHumanoidController m_player;
    PlayerClassManager m_classes;
    Animator m_animator;
    GameObject m_prompt;

    /// <summary>
    /// xUnit makes a new instance for each test, so each one runs with ThrowExceptions on.
    /// </summary>
    public HorseInputTests() { Host.ThrowExceptions = true; }

    /// <summary>
    /// Restores the host settings these tests change, FloorHeight among them, before the base
    /// disposal, so a later test does not start with them.
    /// </summary>
    public override void Dispose()
    {
        Host.ThrowExceptions = false;
        Host.FloorHeight = 0f;
        base.Dispose();
    }

    /// <summary>
    /// Reuses a component the object already has, so a second call on one object sets more fields
    /// on it instead of adding a twin; fields alternate names and values.
    /// </summary>
    static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        var c = go.GetComponent<T>() ?? go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2) Host.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    /// <summary>
    /// SetParent with false keeps local values, so position is relative to the parent wherever the
    /// parent stands.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = position;
        return go;
    }

    static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    static AxisConfiguration Axis(string name, InputType type) { return new AxisConfiguration { name = name, type = type }; }

    /// <summary>
    /// Each class gets its own model child, named after its type, and stats with 100 max health;
    /// World adds PlayerHumanoidController before calling this, so
    /// GetComponent&lt;PlayerController&gt; finds it.
    /// </summary>
    static PlayerClass Class(PlayerClassType type, GameObject player)
    {
        var stats = new CharacterStats();
        stats.MaxHealth = 100;
        var playerClass = new PlayerClass { model = Child(player, type + "Model", Vector3.zero), controller = player.GetComponent<PlayerController>() };
        Host.Set(playerClass, "m_type", type);
        Host.Set(playerClass, "m_stats", stats);
        return playerClass;
    }

    /// <summary>The horse as its prefab holds it: body, mount zone, the gaits' root motion (walk 1.5, trot 3, gallop
    /// 5 m/s), a jump whose clip raises OnJump, swimming states that start and stop the swim, and the AI that walks
    /// to the player and says so.</summary>
    static void HorsePrefab()
    {
        // The factory fills the prefab's object: the first box is the solid body, the second a 4 m
        // trigger, the zone a player stands in to mount.
        Host.RegisterResource(HORSE, Host.Prefab("Horse", go =>
        {
            var cc = go.AddComponent<CharacterController>();
            Host.Set(cc, "m_center", Vector3.up);
            var body = Box(go, Vector3.up, new Vector3(1f, 2f, 2f));
            Box(go, Vector3.up, new Vector3(4f, 2f, 4f), true);
            var a = go.AddComponent<Animator>();
            string[] gaits = { "Idle", "Walk", "Trot", "Gallop" };
            float[] speeds = { 0f, 1.5f, 3f, 5f };
            for (int i = 0; i < gaits.Length; i++)
            {
                Host.AddState(a, gaits[i], 1f, true);
                Host.SetRootMotion(a, gaits[i], new Vector3(0f, 0f, speeds[i]));
            }
            // Every ordered pair of gaits gets a transition, twelve in all, each firing when its
            // target is the gait the flags pick: no forward move gives Idle, else Galloping gives
            // Gallop, Trotting gives Trot, otherwise Walk. With forward and galloping both true
            // only transitions into Gallop pass; each lambda sees its own to, as a foreach
            // variable is fresh per iteration.
            foreach (string from in gaits)
                foreach (string to in gaits)
                    if (from != to) Host.AddTransition(a, from, to, condition: x => to == (!x.GetBool("Horse_ShouldMoveForward") ? "Idle"
                        : x.GetBool("Horse_IsGalloping") ? "Gallop" : x.GetBool("Horse_IsTrotting") ? "Trot" : "Walk"));
            Host.AddState(a, "Jump", 0.5f);
            Host.SetRootMotion(a, "Jump", new Vector3(0f, 0f, 3f));
            Host.AddAnimationEvent(a, "Jump", 0.1f, "OnJump");
            // A null source makes the transition from any state, so the jump, swim and land
            // triggers work from whichever gait plays.
            Host.AddTransition(a, null, "Jump", trigger: "Horse_Jump");
            Host.AddTransition(a, "Jump", "Idle", onExit: true);
            Host.AddState(a, "Swim", 1f, true, null, Message("OnStartSwimming"));
            Host.SetRootMotion(a, "Swim", new Vector3(0f, 0f, 1.5f));
            Host.AddTransition(a, null, "Swim", trigger: "Horse_EnterSwimming");
            Host.AddState(a, "Land", 0.1f, false, null, Message("OnStopSwimming"));
            Host.AddTransition(a, null, "Land", trigger: "Horse_EnterExploration");
            Host.AddTransition(a, "Land", "Idle", onExit: true);

            var rig = go.AddComponent<AIRig>();
            // The tree moves to the value of playerPosition, then sends the message named by the
            // quoted literal, which the inner quotes make a string expression.
            rig.AI.Mind.BehaviorTree = BTAsset.Create("follow", () => new SequencerNode().With(
                new MoveNode { MoveTarget = new Expression("playerPosition") },
                new Beldavik.AI.Action.SendMessage { Message = new Expression("\"OnReachedPlayerPosition\"") }));
            rig.AI.Motor.Speed = 4f;
            rig.AI.Motor.CloseEnoughDistance = 3f;

            Add<HorseLandMotor>(go, "m_characterController", cc, "m_gravity", 20f, "m_jumpHeight", 1f, "m_terminalVelocity", 50f);
            Add<HorseSwimmingMotor>(go, "m_characterController", cc, "m_adjustmentForce", 2f);
            go.AddComponent<HorseSwimmingStarter>();
            Add<HorseController>(go, "m_characterController", cc, "m_aiRig", rig, "m_staticCollider", body,
                "m_dissolveEffect", Add<DisolveBodyEffect>(go, "m_duration", 1f), "m_startSwimDepth", 1.5f, "m_stopSwimDepth", 1f,
                "m_goAwayDelay", 5f, "m_goAwayDistance", 30f, "m_followDistance", 3f, "m_raiderLink", Child(go, "Saddle", Vector3.up).transform,
                "m_mountSpots", new[] { Child(go, "Left", Vector3.left).transform, Child(go, "Right", Vector3.right).transform },
                "m_mountTriggers", new GameObject[0], "m_spawnCollisionMask", (LayerMask)1);
            go.AddComponent<HorseInteractionStarter>();
        }));
    }

    static SendMessageOnState Message(string onEnter)
    {
        var message = ScriptableObject.CreateInstance<SendMessageOnState>();
        Host.Set(message, "m_onEnterMessage", onEnter);
        return message;
    }

    /// <summary>The world: the mobile input configuration, the camera behind the player, the HUD, the horse manager,
    /// the ground (or none), and the humanoid player with its three classes, whose animator (its gravity weight 1) runs
    /// forward while the stick leans forward, plays attacks whose clip opens the right hand's sword and a climb that
    /// moves the player itself; built in the scene, or as its prefab that a spawner brings 2 m above the ground.</summary>
    void World(bool ground = true, bool spawned = false)
    {
        Add<InputManager>(new GameObject("Input"), "inputConfigurations", new List<InputConfiguration> { new InputConfiguration { name = "Mobile",
            axes = new List<AxisConfiguration> { Axis("Horizontal", InputType.RemoteAxis), Axis("Vertical", InputType.RemoteAxis),
                Axis("JumpDodgeKick", InputType.RemoteButton), Axis("HorseSpeedToggle", InputType.RemoteButton), Axis("Mouse X", InputType.MouseAxis) } } });
        // The MainCamera tag is what Camera.main looks for.
        var camera = new GameObject("Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<SimpleRpgCamera>();
        camera.transform.position = new Vector3(0f, 2f, -5f);
        var hud = new GameObject("HUD");
        m_prompt = Child(hud, "Prompt", Vector3.zero);
        m_prompt.SetActive(false);
        Add<UIInterface>(hud, "m_interactPrompt", m_prompt, "m_interactMessage", hud.AddComponent<Text>());
        Add<HorseManager>(new GameObject("Horses"), "m_spawnDistance", 3f, "m_respawnDistance", 20f, "m_spawnRadius", 1f);
        // The ground box is centered 1 m down and 2 m tall, so its top is at y = 0, where the
        // landing asserts expect the player.
        if (ground) Box(new GameObject("Ground") { layer = 8 }, Vector3.down, new Vector3(200f, 2f, 200f));

        // One builder makes either the scene's player or the spawner's prefab, so both carry the
        // same components.
        Action<GameObject> build = player =>
        {
            player.tag = "Player";
            Host.Set(player.AddComponent<CharacterController>(), "m_center", Vector3.up);
            m_animator = player.AddComponent<Animator>();
            // GravityWeight starts at 1 so the motor gets full gravity until a test lowers it.
            m_animator.SetFloat("GravityWeight", 1f);
            Host.AddState(m_animator, "Stand", 1f, true);
            Host.AddState(m_animator, "Run", 1f, true);
            Host.SetRootMotion(m_animator, "Run", new Vector3(0f, 0f, 2f));
            // The two conditions split MoveVertical at 0.5 without overlap: the stick at 1 runs,
            // at 0 stands.
            Host.AddTransition(m_animator, "Stand", "Run", condition: x => x.GetFloat("MoveVertical") > 0.5f);
            Host.AddTransition(m_animator, "Run", "Stand", condition: x => x.GetFloat("MoveVertical") <= 0.5f);
            Host.AddState(m_animator, "Attack", 0.5f);
            Host.AddAnimationEvent(m_animator, "Attack", 0.2f, "OnEnableSwordCollision", 1);
            Host.AddAnimationEvent(m_animator, "Attack", 0.6f, "OnDisableSwordCollision", 1);
            Host.AddTransition(m_animator, null, "Attack", trigger: "Attack");
            Host.AddTransition(m_animator, "Attack", "Stand", onExit: true);
            Host.AddState(m_animator, "Climb", 1f, false, null, ScriptableObject.CreateInstance<ToggleRootMotionOnState>());
            Host.SetRootMotion(m_animator, "Climb", new Vector3(0f, 0f, 2f));
            Host.AddTransition(m_animator, null, "Climb", trigger: "Climb");
            Host.AddTransition(m_animator, "Climb", "Stand", onExit: true);
            Add<HumanoidMotor>(player, "m_gravity", 20f, "m_jumpHeight", 1f, "m_terminalVelocity", 50f);
            player.AddComponent<GravityWeightAdapter>();
            m_player = Add<PlayerHumanoidController>(player, "m_ui", hud);
            m_classes = Add<PlayerClassManager>(player, "m_warrior", Class(PlayerClassType.Warrior, player),
                "m_ranger", Class(PlayerClassType.Ranger, player), "m_mage", Class(PlayerClassType.Mage, player));
            Add<PlayerCharacter>(player, "m_faction", Faction.Player);
        };
        if (!spawned) build(new GameObject("Player"));
        else
        {
            new GameObject("Saves").AddComponent<SaveSystem>();
            // The spawner stands 2 m above the ground top, where the spawned player starts; a
            // SaveSystem comes with it.
            Add<PlayerSpawner>(new GameObject("Spawner"), "m_playerPrefab", Host.Prefab("Player", build)).transform.position = 2f * Vector3.up;
        }
    }

    /// <summary>
    /// Fails the test unless the horse is active and idle within 10 s of simulated time.
    /// </summary>
    HorseController Summon()
    {
        HorseController horse = HorseManager.SummonHorse(HORSE);
        Assert.True(Host.RunUntil(() => horse.IsActive && horse.State == HorseState.Idle, 10f));
        return horse;
    }

    static void Frames(int count) { for (int i = 0; i < count; i++) Host.Step(); }

    [Fact]
    public void TheMountSummonsTheHorseWhichIsMountedFromTheRightRiddenAndLeft()
    {
        HorsePrefab();
        GameObject gallop = null, dismount = null;
        Host.Load(() =>
        {
            World();
            // The stable is a 4 m trigger around the origin where the player starts, holding
            // DisableHorseInArea, so the first summon gives null; x = 10 puts the player 8 m past
            // its edge.
            Box(new GameObject("Stable"), Vector3.zero, new Vector3(4f, 4f, 4f), true).gameObject.AddComponent<DisableHorseInArea>();
            gallop = new GameObject("Gallop");
            gallop.AddComponent<GallopingButton>();
            dismount = new GameObject("Dismount");
            dismount.AddComponent<DismountButton>();
        });
        var item = new UsableItem { type = UsableType.Mount, mountPrefabPath = HORSE };
        Host.Step();
        Assert.Null(HorseManager.SummonHorse(item.mountPrefabPath));
        m_player.transform.position = new Vector3(10f, 0f, 0f);
        Host.Step();

        HorseController horse = Summon();
        // The manager spawns 3 m away with a 1 m spawn radius; the test allows up to 3.5 m from
        // the player.
        Assert.True(Vector3.Distance(horse.RootTransform.position, m_player.transform.position) <= 3.5f);
        Assert.False(gallop.activeSelf || dismount.activeSelf);

        // 1.5 m to the horse's right is inside the mount trigger on that side; two frames let the
        // prompt appear.
        m_player.transform.position = horse.RootTransform.position + horse.RootTransform.right * 1.5f;
        Frames(2);
        Assert.True(m_prompt.activeSelf);
        horse.GetComponent<HorseInteractionStarter>().Interact();
        // Mounting shows the gallop and dismount buttons, hides the prompt and seats the rider at
        // the saddle link.
        Assert.True(m_player.IsRiding && gallop.activeSelf && dismount.activeSelf && !m_prompt.activeSelf);
        Assert.Equal(HorseMountingDirection.Right, horse.MountingDirection);
        Near(horse.RiderLink.position, m_player.transform.position);

        MobileInputAdapter.SetVertical(1f, 1f);
        Vector3 start = horse.RootTransform.position;
        // A second of forward input gives the walked distance as reference: walk moves 1.5 m/s and
        // gallop 5, so a galloping second must cover more than twice it (5 > 3).
        Host.Run(1f);
        float walked = Vector3.Distance(start, horse.RootTransform.position);
        gallop.GetComponent<GallopingButton>().ToggleGalloping();
        Frames(2);
        gallop.GetComponent<GallopingButton>().ToggleGalloping();
        Host.Run(0.5f);
        Assert.True(horse.IsGalloping);
        start = horse.RootTransform.position;
        Host.Run(1f);
        Assert.True(Vector3.Distance(start, horse.RootTransform.position) > 2f * walked);
        MobileInputAdapter.Jump();
        // The jump's root motion and OnJump event lift the horse above 0.3 m within a second, the
        // rider still on the link.
        Assert.True(Host.RunUntil(() => horse.RootTransform.position.y > 0.3f, 1f));
        Near(horse.RiderLink.position, m_player.transform.position);

        // the mouse turning the camera steadily leftward keeps it under the player's control
        var camera = Camera.main.GetComponent<SimpleRpgCamera>();
        // Thirty frames with the mouse moving 2 px left each, from x = 300 to 242.
        for (int i = 0; i < 30; i++)
        {
            Host.SetMouse(new Vector3(300f - 2f * i, 200f, 0f), false);
            Host.Step();
        }
        Assert.True(camera.allowRotation);

        MobileInputAdapter.SetVertical(0f, 0f);
        Host.Run(1f);
        // After a second standing, dismounting hides both buttons, leaves the horse idle and puts
        // the player at its mount spot.
        dismount.GetComponent<DismountButton>().Dismount();
        Assert.False(m_player.IsRiding || gallop.activeSelf || dismount.activeSelf);
        Assert.Equal(HorseState.Idle, horse.State);
        Near(horse.MountSpot.position, m_player.transform.position);
    }

    [Fact]
    public void ANearbyHorseStaysWhereItIsAndAnIdleOneLeftFarAwayDissolves()
    {
        HorsePrefab();
        Host.Load(() => World());
        HorseController horse = Summon();
        Vector3 place = horse.RootTransform.position;
        // Summoning while a horse is out returns that same horse, which stays where it stood.
        Assert.Same(horse, HorseManager.SummonHorse(HORSE));
        Frames(3);
        Near(place, horse.RootTransform.position);

        // 100 m is beyond the 30 m go-away distance: at 4 s, short of the 5 s delay, the horse is
        // still active; by 6 s it is despawning, and its 1 s dissolve ends within 1.5 s more,
        // clearing LoadedHorse.
        m_player.transform.position = new Vector3(0f, 0f, 100f);
        Host.Run(4f);
        Assert.True(horse.IsActive);
        Assert.True(Host.RunUntil(() => horse.IsDespawning, 2f));
        Assert.True(horse.IsActive);
        Assert.True(Host.RunUntil(() => !horse.IsActive, 1.5f));
        Assert.Null(HorseManager.LoadedHorse);
    }

    [Fact]
    public void NoHorseComesInAShelteredSceneNorWhereItDoesNotFit()
    {
        HorsePrefab();
        GameObject cave = null;
        Host.Load(() =>
        {
            World();
            Box(new GameObject("Boulders"), new Vector3(0f, 1f, -9f), new Vector3(5f, 2f, 5f));
            cave = new GameObject("Cave");
            cave.AddComponent<DisableHorseInScene>();
        });
        // DisableHorseInScene anywhere in the scene stops summoning outright.
        Assert.Null(HorseManager.SummonHorse(HORSE));
        UnityEngine.Object.Destroy(cave);
        // Unity's Destroy takes effect at the end of the frame, so a step passes before summoning
        // again.
        Host.Step();
        HorseController horse = HorseManager.SummonHorse(HORSE);
        // A horse is returned this time, but the test expects no valid spot near the Boulders box,
        // so it never becomes active and the warning is logged.
        Host.Run(1f);
        Assert.False(horse.IsActive);
        Assert.Contains("Warning: Failed to find a valid spawn location for the horse", Host.Logs);
    }

    [Fact]
    public void TheSaveSystemRestoresTheHorseOnlyInTheSceneItWasSavedIn()
    {
        // A fresh directory under the temp path, named with a 32-digit Guid, keeps this run's save
        // data apart.
        string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "beldavik-horse-" + Guid.NewGuid().ToString("N"));
        Host.SetPersistentDataPath(dir);
        HorsePrefab();
        Host.RegisterScene("Meadow", () => World());
        Host.RegisterScene("Cave", () => World());
        // The boot scene holds SaveSystem and an ItemDatabase with an empty database asset; Meadow
        // and Cave are scenes that World builds.
        Host.Load(() =>
        {
            var boot = new GameObject("Boot");
            boot.AddComponent<SaveSystem>();
            Host.Set(boot.AddComponent<ItemDatabase>(), "m_databaseAsset", ScriptableObject.CreateInstance<ItemDatabaseAsset>());
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("Meadow");
        Host.Step();
        HorseController horse = Summon();
        // 1.5 m along x puts the horse inside the mount trigger beside the player, so the prompt
        // shows once it is restored.
        horse.RootTransform.position = new Vector3(1.5f, 0f, 0f);
        Vector3 place = horse.RootTransform.position;
        SaveSystem.PreserveData();

        UnityEngine.SceneManagement.SceneManager.LoadScene("Cave");
        Frames(2);
        // In Cave no horse is loaded; back in Meadow the saved one returns, idle at the saved
        // place.
        Assert.Null(HorseManager.LoadedHorse);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Meadow");
        Frames(2);
        horse = HorseManager.LoadedHorse;
        Assert.True(horse.IsActive && horse.State == HorseState.Idle);
        Near(place, horse.RootTransform.position);
        // the restored horse beside the player prompts Mount, and the player mounts it.
        Assert.True(m_prompt.activeSelf);
        horse.GetComponent<HorseInteractionStarter>().Interact();
        Assert.True(m_player.IsRiding);
        System.IO.Directory.Delete(dir, true);
    }

    [Fact]
    public void DeepWaterMakesTheRiddenHorseSwimHidingTheDismountAndGallopButtonsUntilItIsBackAshore()
    {
        HorsePrefab();
        GameObject gallop = null, dismount = null;
        Host.Load(() =>
        {
            World(false);
            // A shore at height 0 for z < 0, then a lake bed sinking to 3 m; the water's surface is at 0.5.
            Host.SetTerrainHeight(new GameObject("Terrain").AddComponent<Terrain>(), (x, z) => z <= 0f ? 0f : Mathf.Max(-0.5f * z, -3f));
            // The lake's trigger is centered at y -1.25 and 3.5 m tall, so it spans -3 up to the
            // 0.5 surface, and z from 0 to 40.
            Box(new GameObject("Lake"), new Vector3(0f, -1.25f, 20f), new Vector3(40f, 3.5f, 40f), true).gameObject.AddComponent<WaterVolume>();
            gallop = new GameObject("Gallop");
            gallop.AddComponent<GallopingButton>();
            dismount = new GameObject("Dismount");
            dismount.AddComponent<DismountButton>();
        });
        // The horse is summoned at a set pose on the shore, 3 m before the water, with the player
        // 1.5 m to its right.
        HorseController horse = HorseManager.SummonHorse(HORSE, new Vector3(0f, 0f, -3f), Quaternion.identity);
        m_player.transform.position = new Vector3(1.5f, 0f, -3f);
        Frames(2);
        horse.GetComponent<HorseInteractionStarter>().Interact();
        MobileInputAdapter.SetVertical(1f, 1f);

        // Forward input walks it out until it swims, which is expected to hide both buttons.
        Assert.True(Host.RunUntil(() => horse.IsSwimming, 5f));
        Assert.False(gallop.activeSelf || dismount.activeSelf);
        // Dismounting is refused while swimming; after a second the horse is expected afloat with
        // its root near y = -1.
        MobileInputAdapter.DismountHorse();
        Assert.True(m_player.IsRiding);
        Host.Run(1f);
        Assert.True(horse.IsSwimming && Mathf.Abs(horse.RootTransform.position.y + 1f) < 0.05f);

        // A 180° yaw points its forward at -z, back to shore, where the swim ends, Exploration
        // returns and both buttons show again.
        horse.RootTransform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Assert.True(Host.RunUntil(() => !horse.IsSwimming, 5f));
        Assert.Equal(HorseState.Exploration, horse.State);
        Assert.True(gallop.activeSelf && dismount.activeSelf);
    }

    [Fact]
    public void TouchButtonsAttackDodgeJumpDrawAndChangeClass()
    {
        GameObject sword = null, jump = null;
        Image icon = null;
        Host.Load(() =>
        {
            World();
            sword = new GameObject("Sword");
            Box(sword, Vector3.zero, Vector3.one, true);
            sword.AddComponent<SwordStatus>();
            // The attack clip's events at 0.2 and 0.6 of its 0.5 s, 0.1 s and 0.3 s in, are
            // expected to enable then disable this sword's collider, both within the 0.5 s waits.
            m_classes.Warrior.weaponModels.Add(sword);
            jump = new GameObject("Jump");
            jump.AddComponent<JumpButton>();
            icon = new GameObject("Avatar").AddComponent<Image>();
            Add<AvatarButton>(icon.gameObject, "m_icon", icon);
            // Only the mage gets an icon, so the avatar's overrideSprite can be checked after
            // switching to it.
            Host.Set(m_classes.Mage, "m_icon", Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero));
        });
        Host.Step();
        Assert.True(jump.activeSelf);

        new GameObject("Attack").AddComponent<AttackButton>().Attack();
        var collider = sword.GetComponent<Collider>();
        Assert.True(Host.RunUntil(() => collider.enabled, 0.5f));
        Assert.Same(m_player.Character, Host.Get<Character>(sword.GetComponent<SwordStatus>(), "m_attacker"));
        Assert.True(Host.RunUntil(() => !collider.enabled, 0.5f));

        // The stick held right for a step gives a dodge angle of 90°.
        MobileInputAdapter.SetHorizontal(1f, 1f);
        Host.Step();
        new GameObject("Dodge").AddComponent<DodgeButton>().Dodge();
        Assert.Equal(90f, m_animator.GetFloat("DodgeAngle"), 3);
        Assert.True(m_animator.GetBool("Dodge"));
        MobileInputAdapter.SetHorizontal(0f, 0f);

        // After SheatheWeapon the test expects the player in combat stance with EnterCombat set.
        new GameObject("Draw").AddComponent<DrawWeaponButton>().SheatheWeapon();
        Assert.True(m_player.IsInCombatStance && m_animator.GetBool("EnterCombat"));

        // Simulating JumpDodgeKick jumps above 0.5 m within 1 s, then the player is grounded at
        // the ground top within 2 s.
        new GameObject("Simulate").AddComponent<UISimulateInput>().Simulate("JumpDodgeKick");
        Assert.True(Host.RunUntil(() => m_player.transform.position.y > 0.5f, 1f));
        Assert.True(Host.RunUntil(() => m_player.GetComponent<HumanoidMotor>().IsGrounded && m_player.transform.position.y < 0.01f, 2f));

        // Mage is still locked, so cycling stays on Warrior; once unlocked, cycling reaches Mage
        // and shows its icon.
        icon.GetComponent<AvatarButton>().CyclePlayerClass();
        Assert.Equal(PlayerClassType.Warrior, m_classes.CurrentClass.Type);
        m_classes.UnlockPlayerClass(PlayerClassType.Mage);
        icon.GetComponent<AvatarButton>().CyclePlayerClass();
        Assert.Equal(PlayerClassType.Mage, m_classes.CurrentClass.Type);
        Assert.Same(m_classes.Mage.Icon, icon.overrideSprite);
    }

    [Fact]
    public void ThePlayerSpawnedFromItsPrefabFallsToTheGroundAndJumpsAndLandsByTheJumpButton()
    {
        Host.Load(() => World(spawned: true));
        // The player is the spawner's instance, so it is fetched through
        // PlayerController.GetInstance instead of taken from the field World's builder set.
        m_player = (PlayerHumanoidController)PlayerController.GetInstance();
        var motor = m_player.GetComponent<HumanoidMotor>();
        // It starts at the spawner's y = 2 and must fall to the ground top and be grounded within
        // 2 s.
        Assert.Equal(2f, m_player.transform.position.y, 3);
        Assert.True(Host.RunUntil(() => motor.IsGrounded && m_player.transform.position.y < 0.01f, 2f));
        new GameObject("Jump").AddComponent<JumpButton>().Jump();
        Assert.True(Host.RunUntil(() => m_player.transform.position.y > 0.5f, 1f));
        Assert.True(Host.RunUntil(() => motor.IsGrounded && m_player.transform.position.y < 0.01f, 2f));
    }

    [Fact]
    public void TheFootIKComesOnAndTheMotorRunsAndLandsOnAPlatformThatPushesAndStatesTakeTheRootMotion()
    {
        PushCharacterController platform = null;
        Host.Load(() =>
        {
            World();
            var raft = new GameObject("Raft");
            raft.transform.position = new Vector3(0f, 0f, 10f);
            // The raft's controller is 1 m tall with its center 0.5 up, so it spans y 0 to 1 at z
            // = 10.
            Host.Set(raft.AddComponent<CharacterController>(), "m_center", new Vector3(0f, 0.5f, 0f));
            Host.Set(raft.GetComponent<CharacterController>(), "m_height", 1f);
            platform = Add<PushCharacterController>(raft, "m_pushForce", 3f, "m_forceReductionSpeed", 1f);
            Add<PlayerIKController>(m_player.gameObject, "m_enableFootIK", true);
            // Both IK components start disabled so the class change can be seen turning them on:
            // the grounder at once, the biped one within 0.3 s.
            m_classes.Mage.model.AddComponent<RootMotion.FinalIK.GrounderBipedIK>().enabled = false;
            m_classes.Mage.model.AddComponent<RootMotion.FinalIK.BipedIK>().enabled = false;
        });
        m_classes.UnlockPlayerClass(PlayerClassType.Mage);
        m_classes.ChangeClass(PlayerClassType.Mage);
        Assert.True(m_classes.Mage.model.GetComponent<RootMotion.FinalIK.GrounderBipedIK>().enabled);
        Assert.False(m_classes.Mage.model.GetComponent<RootMotion.FinalIK.BipedIK>().enabled);
        Host.Run(0.3f);
        Assert.True(m_classes.Mage.model.GetComponent<RootMotion.FinalIK.BipedIK>().enabled);

        MobileInputAdapter.SetVertical(1f, 1f);
        Host.Run(1f);
        // Run's root motion is 2 m/s; a second of forward input is expected to carry the player
        // 1.5 to 2.1 m.
        Assert.InRange(m_player.transform.position.z, 1.5f, 2.1f);
        MobileInputAdapter.SetVertical(0f, 0f);

        // GravityWeightAdapter is expected to hand the animator's GravityWeight to the motor on
        // the next step.
        m_animator.SetFloat("GravityWeight", 0.25f);
        Host.Step();
        Assert.Equal(0.25f, m_player.GetComponent<HumanoidMotor>().GravityWeight);
        m_animator.SetFloat("GravityWeight", 1f);

        // Climb's root motion would move 1 m in 0.5 s; z stays put while its script holds root
        // motion off, and once the 1 s climb ends it is on again.
        m_animator.SetTrigger("Climb");
        Frames(2);
        Assert.False(m_player.ApplyRootMotion);
        float z = m_player.transform.position.z;
        Host.Run(0.5f);
        Assert.Equal(z, m_player.transform.position.z, 3);
        Host.Run(1f);
        Assert.True(m_player.ApplyRootMotion);

        // Placed above the raft, the player lands on it and the push is expected to carry it more
        // than 1 m toward -x within a second.
        m_player.transform.position = new Vector3(0f, 2f, 10f);
        Host.Run(1f);
        Assert.True(m_player.transform.position.x < -1f);
    }

    [Fact]
    public void InWaterTheRippleFollowsTheSurfaceAndBubblesLeaveTheMouthUnderWater()
    {
        // Each effect prefab is a CombatVisualEffect whose particle template is a second prefab
        // holding a ParticleSystem and a PooledParticleEffect.
        Func<string, GameObject> effect = name => Host.Prefab(name, go => Add<CombatVisualEffect>(go, "m_particleEffectTemplate",
            Host.Prefab(name + "Particles", p => { p.AddComponent<ParticleSystem>(); p.AddComponent<PooledParticleEffect>(); })));
        PlayerParticleController particles = null;
        Transform mouth = null;
        Host.Load(() =>
        {
            World();
            // The pond's trigger spans y -2 to 0, x -5 to 5 and z 15 to 25.
            Box(new GameObject("Pond"), new Vector3(0f, -1f, 20f), new Vector3(10f, 2f, 10f), true).gameObject.AddComponent<WaterVolume>();
            particles = Add<PlayerParticleController>(m_player.gameObject, "m_waterRipplePrefab", effect("Ripple"), "m_swimRipplePrefab", effect("SwimRipple"),
                "m_waterBubblesPrefab", effect("Bubbles"), "m_waterSplashPrefab", effect("Splash"));
            mouth = Child(m_player.gameObject, "Mouth", new Vector3(0f, 1.9f, 0f)).transform;
            m_classes.Warrior.avatarProperties = Child(m_player.gameObject, "Avatar", Vector3.zero).AddComponent<Beldavik.Customization.AvatarPrefabSettings>();
            m_classes.Warrior.avatarProperties.mouthSocket = mouth;
        });
        // At (0, 0, 20) the player stands on the ground top inside the pond, wading, and the
        // wading ripple sits at the surface above it.
        m_player.transform.position = new Vector3(0f, 0f, 20f);
        Frames(3);
        Assert.False(m_player.IsSwimming);
        var ripple = Host.Get<PooledParticleEffect>(particles, "m_waterRippleInstance");
        Near(new Vector3(0f, 0f, 20f), ripple.transform.position);

        // With the floor lowered to the pond's bottom at -2 and the ground removed, the player
        // sinks until it swims; a frame later the swim ripple has replaced the wading one.
        Host.FloorHeight = -2f;
        UnityEngine.Object.Destroy(GameObject.Find("Ground"));
        Assert.True(Host.RunUntil(() => m_player.IsSwimming, 2f));
        Frames(1);
        Assert.Null(Host.Get<PooledParticleEffect>(particles, "m_waterRippleInstance"));
        Assert.NotNull(Host.Get<PooledParticleEffect>(particles, "m_swimRippleInstance"));

        // Moving the mouth socket down to the player's origin puts it under water, which brings
        // the bubbles and, by the assert, clears the swim ripple.
        mouth.localPosition = Vector3.zero;
        Frames(2);
        var bubbles = Host.Get<PooledParticleEffect>(particles, "m_waterBubbleInstance");
        Assert.True(bubbles.gameObject.activeSelf);
        Assert.Null(Host.Get<PooledParticleEffect>(particles, "m_swimRippleInstance"));
    }

    [Fact]
    public void FlyCameraTakesControlFliesByTheAxesAndGivesItBackAndThePresetButtonMovesTheReticle()
    {
        FlyCamera fly = null;
        RectTransform reticle = null;
        Host.Load(() =>
        {
            World();
            var camera = Camera.main.gameObject;
            // One cycle is expected to move the reticle to the second preset's offset.
            camera.GetComponent<SimpleRpgCamera>().presets = new[] { new SimpleRpgCamera.Preset(), new SimpleRpgCamera.Preset { reticleOffset = new Vector2(40f, 10f) } };
            fly = Add<FlyCamera>(camera, "m_flySpeed", 4f, "m_yLimits", new Vector2(-80f, 80f));
            reticle = new GameObject("Reticle").AddComponent<RectTransform>();
            Add<CycleCameraPresetsButton>(new GameObject("Presets"), "m_aimReticle", reticle);
        });
        Host.Step();
        Vector3 start = fly.transform.position;
        // Activating hands control to the fly camera: the player stops taking input, the HUD
        // holding the prompt is hidden and the follow camera is disabled.
        fly.Activate();
        Assert.False(m_player.IsControllable || m_prompt.transform.parent.gameObject.activeSelf || fly.GetComponent<SimpleRpgCamera>().enabled);
        MobileInputAdapter.SetVertical(1f, 1f);
        Host.Run(1f);
        // At fly speed 4, a second of forward input moves it about 4 m, 3.5 to 4.5 allowed, while
        // the player stays at z = 0.
        Assert.InRange(Vector3.Distance(start, fly.transform.position), 3.5f, 4.5f);
        Assert.Equal(0f, m_player.transform.position.z, 3);
        // Deactivating puts the camera back where it started and gives control back to the player.
        fly.Deactivate();
        Near(start, fly.transform.position);
        Assert.True(m_player.IsControllable && fly.GetComponent<SimpleRpgCamera>().enabled);

        GameObject.Find("Presets").GetComponent<CycleCameraPresetsButton>().Cycle();
        Assert.Equal(new Vector2(40f, 10f), reticle.anchoredPosition);
    }
}
