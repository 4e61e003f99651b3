// The start, an enemy: a bandit with a sword sees the player, draws, closes in and attacks (its animator's states run
// the game's state scripts, its clip's events open the sword's collision window); the player swings back, the
// bandit blocks the swings it sees coming and reels from the others, and falls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Beldavik.AI.Action;
using RAIN.BehaviorTrees;
using RAIN.Core;
using RAIN.Entities;
using RAIN.Perception.Sensors;
using RAIN.Representation;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class AIEnemyScene
{
    static GameObject Part(string name, Transform parent, Vector3 local, Vector3? trigger = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        if (trigger.HasValue) { var box = go.AddComponent<BoxCollider>(); box.size = trigger.Value; box.isTrigger = true; }
        return go;
    }

    static Character Fighter(string name, Faction faction, Vector3 position, int health, int blockReduction = 0)
    {
        var body = new GameObject(name) { tag = name == "Player" ? "Player" : "Enemy" };
        body.transform.position = position;
        var stats = new CharacterStats();
        stats.Reset();
        foreach (var f in new object[] { "m_maxHealth", health, "m_maxEnergy", 100, "m_physicalDamage", new IntRange(8, 12), "m_magicalDamage", new IntRange(0, 0), "m_staggerChance", 50, "m_blockReduction", blockReduction }.Chunk(2))
            Host.Set(stats, (string)f[0], f[1]);
        Character c = name == "Player" ? Add<PlayerCharacter>(body, "m_stats", stats, "m_faction", faction) : Add<Character>(body, "m_stats", stats, "m_faction", faction);
        Add<CharacterHitbox>(Part("Hitbox", body.transform, Vector3.up, new Vector3(1f, 2f, 1f)), "m_root", body);
        Part("Entity", body.transform, Vector3.zero).AddComponent<EntityRig>();
        return c;
    }

    static StateMachineBehaviour Script<T>(params object[] fields) where T : StateMachineBehaviour
    {
        var s = ScriptableObject.CreateInstance<T>();
        for (int i = 0; i < fields.Length; i += 2) Host.Set(s, (string)fields[i], fields[i + 1]);
        return s;
    }

    public static void Run()
    {
        Console.WriteLine("== AI: a bandit fights the player ==");
        var factions = ScriptableObject.CreateInstance<FactionSettings>();
        Type mask = typeof(FactionSettings).GetNestedType("Mask", BindingFlags.NonPublic);
        foreach (string table in new[] { "m_conflictMasks", "m_allianceMasks", "m_neutralityMasks" })
        {
            Array masks = Array.CreateInstance(mask, 13);
            for (int i = 0; i < 13; i++)
            {
                object m = Activator.CreateInstance(mask);
                var data = new bool[13];
                if (table == "m_conflictMasks" && (i == 1 || i == 4)) data[i == 1 ? 4 : 1] = true;   // Player and Bandit
                Host.Set(m, "data", data);
                masks.SetValue(m, i);
            }
            Host.Set(factions, table, masks);
        }
        Host.RegisterResource(RPGUtils.FACTION_SETTINGS_PATH, factions);
        var blocks = ScriptableObject.CreateInstance<AnimationSyncLookup>();
        Host.Set(blocks, "m_entries", new[] { new AnimationSyncLookup.Entry { clipID = "Overhead", id = 1 } });
        var items = ScriptableObject.CreateInstance<ItemDatabaseAsset>();
        items.usableItems = new List<UsableItem>();
        items.equipableItems = new List<EquipableItem> { new EquipableItem { id = 1, name = "Sword", type = EquipableType.Sword, weaponModelPath = "Weapons/Sword",
            primaryHandSocket = new WeaponSocket { name = "hand_r", positionOffset = new Vector3(0f, 0f, 0.6f) }, primaryHolsterSocket = new WeaponSocket { name = "spine" } } };
        Host.RegisterResource("Weapons/Sword", Host.Prefab("Sword", go => { go.AddComponent<BoxCollider>().isTrigger = true; go.GetComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 1.2f); go.AddComponent<SwordStatus>(); }));
        var popup = Host.Prefab("DamagePopup", go => Add<DamagePopup>(go, "m_text", go.AddComponent<Text>()));

        Character player = null, bandit = null;
        SwordStatus playerSword = null;
        Host.Load(() =>
        {
            Add<ItemDatabase>(new GameObject("Items"), "m_databaseAsset", items);
            Add<DamagePopupManager>(new GameObject("DamagePopups"), "m_damagePopupPrefab", popup);
            player = Fighter("Player", Faction.Player, new Vector3(40f, 0f, 0f), 150);
            player.gameObject.AddComponent<PlayerController>();
            player.gameObject.AddComponent<PlayerCombatController>();
            playerSword = Part("Sword", player.transform, new Vector3(0.3f, 1f, 0.5f), new Vector3(0.1f, 0.1f, 1f)).AddComponent<SwordStatus>();

            bandit = Fighter("Bandit", Faction.Bandit, new Vector3(40f, 0f, 8f), 60, 50);
            bandit.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            bandit.gameObject.AddComponent<AICombatController>();
            var sockets = new[] { Part("hand_r", bandit.transform, new Vector3(0.3f, 1f, 0.4f)).transform, Part("spine", bandit.transform, new Vector3(0f, 1.3f, -0.2f)).transform };
            var rig = Part("AI", bandit.transform, Vector3.zero).AddComponent<AIRig>();
            rig.AI.Motor.Speed = 3f;
            rig.AI.Motor.CloseEnoughDistance = 1.2f;
            rig.AI.Senses.AddSensor(new VisualSensor { SensorName = "VisualSensor", Range = 10f });
            rig.AI.CustomElements.AddRange(new CustomAIElement[] { new AISharedStatusModule(), new AIMeleeCombatModule() });
            rig.AI.Mind.BehaviorTree = BTAsset.Create("Bandit", () => new SelectorNode().With(
                new ConstraintNode { Constraint = new Expression("isDead") },
                new SequencerNode().With(
                    new HitRangeCheck { DistanceToTarget = new Expression("distanceToOpponent"), HitRange = new Expression("1.5"), ReturnImmediately = new Expression("true") },
                    new SwordAttack { FaceTarget = new Expression("opponent"), TransitionLength = new Expression("0.1") },
                    new RandomTimer { MinTime = new Expression("0.5"), MaxTime = new Expression("1") }),
                new MoveNode { MoveTarget = new Expression("opponent") }));

            Animator a = bandit.gameObject.AddComponent<Animator>();
            Host.AddState(a, "Idle", 1f, true);
            Host.AddState(a, "Draw", 0.3f);
            Host.AddState(a, "Attack", 0.6f, false, null, Script<ToggleParameterOnState>("m_parameterName", "IsAttacking"), Script<SynchroniseAttackOnStateEnter>("m_attackClipID", "Thrust"));
            Host.AddState(a, "Block", 0.5f, false, null, Script<ToggleParameterOnState>("m_parameterName", "IsBlocking"));
            Host.AddState(a, "Hit", 0.4f, false, null, Script<ToggleParameterOnState>("m_parameterName", "IsHit"));
            Host.AddState(a, "Death", 2f);
            Host.AddAnimationEvent(a, "Draw", 0.5f, "OnTakeWeaponFromMountSlot");
            Host.AddAnimationEvent(a, "Attack", 0.4f, "OnEnableSwordCollision", 1);
            Host.AddAnimationEvent(a, "Attack", 0.7f, "OnDisableSwordCollision", 1);
            Host.AddAnimationEvent(a, "Block", 0.05f, "OnBlockingStart");
            Host.AddAnimationEvent(a, "Block", 0.95f, "OnBlockingEnd");
            Host.AddTransition(a, "Idle", "Draw", trigger: "EnterCombat");
            Host.AddTransition(a, "Idle", "Attack", trigger: "Attack");
            Host.AddTransition(a, null, "Block", trigger: "Block");
            Host.AddTransition(a, "Idle", "Hit", trigger: "Hit");
            Host.AddTransition(a, "Attack", "Hit", trigger: "Hit");
            Host.AddTransition(a, null, "Death", trigger: "Die");
            foreach (string s in new[] { "Draw", "Attack", "Block", "Hit" }) Host.AddTransition(a, s, "Idle", onExit: true);
            Add<AIControllerMelee>(bandit.gameObject, "m_swordItemID", 1, "m_attackToBlockLookup", blocks, "m_weaponSockets", sockets);
        });
        playerSword.SetAttacker(player);
        foreach (Character c in new[] { player, bandit })
        {
            Character who = c;
            who.DamageTaken += (attacker, amount) => Console.WriteLine($"[{Time.time:0.00}s] {attacker.name} hits {who.name} for {amount}{(who.IsBlocking ? " (blocked)" : "")}: health {who.Health}");
            who.HealthDepleted += x => Console.WriteLine($"[{Time.time:0.00}s] {who.name} dies");
        }

        Animator animator = bandit.GetComponent<Animator>();
        string state = null;
        Action watch = () =>
        {
            if (Host.CurrentState(animator) != state && (state = Host.CurrentState(animator)) != "Idle")
                Console.WriteLine($"[{Time.time:0.00}s] Bandit: {state}");
        };
        Vector3 rest = playerSword.transform.localPosition;
        for (int swing = 0; bandit.Health > 0 && player.Health > 0 && swing < 30; swing++)
        {
            // The player strikes when the bandit is near and not attacking.
            for (int i = 0; i < 20 || animator.GetBool("IsAttacking"); i++) { Host.Step(0.05f); watch(); }
            if (Vector3.Distance(player.transform.position, bandit.transform.position) > 2f) continue;
            // The player's swing: an overhead blow is seen coming (its clip tells its target), the others are not.
            string clip = swing % 2 == 0 ? "Overhead" : "Slash";
            Console.WriteLine($"[{Time.time:0.00}s] Player swings ({clip})");
            bandit.SendMessage("OnSynchroniseWithOpponentAttack", clip);
            for (int i = 0; i < 4; i++) { Host.Step(0.05f); watch(); }
            Host.AnimationEvent(playerSword.gameObject, "OnEnableCollision");
            playerSword.transform.position = bandit.transform.position + Vector3.up;
            Host.Step(0.05f);
            Host.AnimationEvent(playerSword.gameObject, "OnDisableCollision");
            playerSword.transform.localPosition = rest;
        }
        for (int i = 0; i < 10; i++) { Host.Step(0.05f); watch(); }
    }
}
