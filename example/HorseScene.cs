// The start, the horse: the player's Mount summons the horse, which comes from behind the camera to the player;
// the player walks to its right side, mounts at the prompt and rides it with the touch controls (the stick, the
// gallop button, a simulated jump button), then gets off with the dismount button.
using System;
using System.Collections.Generic;
using Beldavik.UI;
using Beldavik.UI.Mobile;
using RAIN.BehaviorTrees;
using RAIN.Core;
using RAIN.Representation;
using TeamUtility.IO;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class HorseScene
{
    static Transform Child(GameObject parent, string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = position;
        return go.transform;
    }

    static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    // The horse's prefab: its body, its mount zone, gaits whose clips carry it (walk 1.5, trot 3, gallop 5 m/s), a
    // jump whose clip raises OnJump, and the AI that walks it to the player.
    static GameObject HorsePrefab()
    {
        return Host.Prefab("Horse", go =>
        {
            var cc = go.AddComponent<CharacterController>();
            Host.Set(cc, "m_center", Vector3.up);
            var body = Box(go, Vector3.up, new Vector3(1f, 2f, 2f), false);
            Box(go, Vector3.up, new Vector3(4f, 2f, 4f), true);
            var a = go.AddComponent<Animator>();
            string[] gaits = { "Idle", "Walk", "Trot", "Gallop" };
            float[] speeds = { 0f, 1.5f, 3f, 5f };
            for (int i = 0; i < gaits.Length; i++)
            {
                Host.AddState(a, gaits[i], 1f, true);
                Host.SetRootMotion(a, gaits[i], new Vector3(0f, 0f, speeds[i]));
            }
            foreach (string from in gaits)
                foreach (string to in gaits)
                    if (from != to) Host.AddTransition(a, from, to, condition: x => to == (!x.GetBool("Horse_ShouldMoveForward") ? "Idle"
                        : x.GetBool("Horse_IsGalloping") ? "Gallop" : x.GetBool("Horse_IsTrotting") ? "Trot" : "Walk"));
            Host.AddState(a, "Jump", 0.5f);
            Host.SetRootMotion(a, "Jump", new Vector3(0f, 0f, 3f));
            Host.AddAnimationEvent(a, "Jump", 0.1f, "OnJump");
            Host.AddTransition(a, null, "Jump", trigger: "Horse_Jump");
            Host.AddTransition(a, "Jump", "Idle", onExit: true);

            var rig = go.AddComponent<AIRig>();
            rig.AI.Mind.BehaviorTree = BTAsset.Create("follow", () => new SequencerNode().With(
                new MoveNode { MoveTarget = new Expression("playerPosition") },
                new Beldavik.AI.Action.SendMessage { Message = new Expression("\"OnReachedPlayerPosition\"") }));
            rig.AI.Motor.Speed = 4f;
            rig.AI.Motor.CloseEnoughDistance = 3f;
            Add<HorseLandMotor>(go, "m_characterController", cc, "m_gravity", 20f, "m_jumpHeight", 1f, "m_terminalVelocity", 50f);
            Add<HorseSwimmingMotor>(go, "m_characterController", cc);
            Add<HorseController>(go, "m_characterController", cc, "m_aiRig", rig, "m_staticCollider", body,
                "m_dissolveEffect", Add<DisolveBodyEffect>(go), "m_goAwayDelay", 30f, "m_goAwayDistance", 50f, "m_followDistance", 3f,
                "m_raiderLink", Child(go, "Saddle", Vector3.up), "m_mountSpots", new[] { Child(go, "Left", Vector3.left), Child(go, "Right", Vector3.right) },
                "m_mountTriggers", new GameObject[0], "m_spawnCollisionMask", (LayerMask)1);
            go.AddComponent<HorseInteractionStarter>();
        });
    }

    static PlayerClass Class(PlayerClassType type, PlayerController player)
    {
        var stats = new CharacterStats();
        stats.MaxHealth = 100;
        var playerClass = new PlayerClass { controller = player };
        Host.Set(playerClass, "m_type", type);
        Host.Set(playerClass, "m_stats", stats);
        return playerClass;
    }

    public static void Run()
    {
        Console.WriteLine("== Horse ==");
        Host.Reset();
        var mount = new UsableItem { name = "Brown Horse", type = UsableType.Mount, mountPrefabPath = "Horses/Brown" };
        Host.RegisterResource(mount.mountPrefabPath, HorsePrefab());

        PlayerHumanoidController player = null;
        GameObject prompt = null, gallop = null, dismount = null;
        Host.Load(() =>
        {
            // The touch controls' configuration of the Input Manager: the stick's axes and the buttons are remote.
            var axes = new List<AxisConfiguration>();
            foreach (string name in new[] { "Horizontal", "Vertical" }) axes.Add(new AxisConfiguration { name = name, type = InputType.RemoteAxis });
            foreach (string name in new[] { "JumpDodgeKick", "HorseSpeedToggle" }) axes.Add(new AxisConfiguration { name = name, type = InputType.RemoteButton });
            Add<InputManager>(new GameObject("Input"), "inputConfigurations", new List<InputConfiguration> { new InputConfiguration { name = "Touch", axes = axes } });
            var camera = new GameObject("Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<SimpleRpgCamera>();
            camera.transform.position = new Vector3(0f, 2f, -5f);
            var hud = new GameObject("HUD");
            prompt = Child(hud, "Prompt", Vector3.zero).gameObject;
            prompt.SetActive(false);
            Add<UIInterface>(hud, "m_interactPrompt", prompt, "m_interactMessage", hud.AddComponent<Text>());
            gallop = Child(hud, "Gallop", Vector3.zero).gameObject;
            gallop.AddComponent<GallopingButton>();
            dismount = Child(hud, "Dismount", Vector3.zero).gameObject;
            dismount.AddComponent<DismountButton>();
            Add<HorseManager>(new GameObject("Horses"), "m_spawnDistance", 3f, "m_respawnDistance", 20f, "m_spawnRadius", 1f);
            Box(new GameObject("Ground") { layer = 8 }, Vector3.down, new Vector3(200f, 2f, 200f), false);

            var hero = new GameObject("Player") { tag = "Player" };
            Host.Set(hero.AddComponent<CharacterController>(), "m_center", Vector3.up);
            hero.AddComponent<Animator>();
            Add<HumanoidMotor>(hero, "m_gravity", 20f, "m_jumpHeight", 1f, "m_terminalVelocity", 50f);
            player = Add<PlayerHumanoidController>(hero, "m_ui", hud);
            Add<PlayerClassManager>(hero, "m_warrior", Class(PlayerClassType.Warrior, player), "m_ranger", Class(PlayerClassType.Ranger, player),
                "m_mage", Class(PlayerClassType.Mage, player));
            Add<PlayerCharacter>(hero, "m_faction", Faction.Player);
        });
        Host.Step();
        player.HorseMounted += () => Console.WriteLine($"[{Time.time:0.00}s] The player mounts (buttons: gallop {gallop.activeSelf}, dismount {dismount.activeSelf})");
        player.HorseDismounted += () => Console.WriteLine($"[{Time.time:0.00}s] The player gets off at {player.transform.position}");

        // As the inventory uses the equipped Mount.
        Console.WriteLine($"[{Time.time:0.00}s] The player uses {mount.name}");
        HorseController horse = HorseManager.SummonHorse(mount.mountPrefabPath);
        Host.RunUntil(() => horse.IsActive, 1f);
        Console.WriteLine($"[{Time.time:0.00}s] The horse appears at {horse.RootTransform.position} and comes to the player");
        Host.RunUntil(() => horse.State == HorseState.Idle, 10f);
        Console.WriteLine($"[{Time.time:0.00}s] The horse waits at {horse.RootTransform.position}");

        player.transform.position = horse.RootTransform.position + horse.RootTransform.right * 1.5f;
        Host.Run(0.1f);
        Console.WriteLine($"[{Time.time:0.00}s] The player walks to its right side: prompt \"{UIInterface.Instance.GetComponent<Text>().text}\" shown {prompt.activeSelf}");
        // As the player's interaction with its target does.
        horse.GetComponent<HorseInteractionStarter>().Interact();
        Console.WriteLine($"[{Time.time:0.00}s] Mounted from the {horse.MountingDirection} side");

        MobileInputAdapter.SetVertical(1f, 1f);
        Vector3 from = horse.RootTransform.position;
        Host.Run(1f);
        Console.WriteLine($"[{Time.time:0.00}s] The stick forward: the horse walks {Vector3.Distance(from, horse.RootTransform.position):0.0} m in a second");
        for (int i = 0; i < 2; i++)
        {
            gallop.GetComponent<GallopingButton>().ToggleGalloping();
            Host.Run(0.1f);
        }
        from = horse.RootTransform.position;
        Host.Run(1f);
        Console.WriteLine($"[{Time.time:0.00}s] The gallop button twice (trot, gallop): {Vector3.Distance(from, horse.RootTransform.position):0.0} m in a second");
        new GameObject("JumpPad").AddComponent<UISimulateInput>().Simulate("JumpDodgeKick");
        float top = 0f;
        for (int i = 0; i < 30; i++) { Host.Step(); top = Mathf.Max(top, horse.RootTransform.position.y); }
        Console.WriteLine($"[{Time.time:0.00}s] The jump button: the horse jumps {top:0.00} m high, the rider on its back");

        MobileInputAdapter.SetVertical(0f, 0f);
        Host.Run(1f);
        dismount.GetComponent<DismountButton>().Dismount();
        Console.WriteLine($"[{Time.time:0.00}s] The horse is {horse.State}; buttons: gallop {gallop.activeSelf}, dismount {dismount.activeSelf}");
    }
}
