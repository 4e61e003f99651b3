// The start, combat: the player walks up to a training dummy and hits it with a sword until it dies;
// the dummy gives its XP and comes back after its delay.
using System;
using System.Reflection;
using Beldavik.Tests;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class CombatScene
{
    static GameObject Trigger(string name, Transform parent, Vector3 localPosition, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    static CharacterStats Stats(int maxHealth, int damage)
    {
        var stats = new CharacterStats();
        stats.Reset();
        stats.MaxHealth = maxHealth;
        stats.PhysicalDamage = new IntRange(damage, damage + 10);
        stats.MagicalDamage = new IntRange(0, 0);
        return stats;
    }

    public static void Run()
    {
        Console.WriteLine("== Combat ==");
        // The faction table as the editor makes a new one (Reset): Neutral, Player, Companion, none allied.
        var factions = ScriptableObject.CreateInstance<FactionSettings>();
        typeof(FactionSettings).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(factions, null);
        Host.RegisterResource(RPGUtils.FACTION_SETTINGS_PATH, factions);
        var popup = Host.Prefab("DamagePopup", go => Add<DamagePopup>(go, "m_text", go.AddComponent<Text>()));

        PlayerCharacter player = null;
        Character dummy = null;
        SwordStatus sword = null;
        Host.Load(() =>
        {
            Add<DamagePopupManager>(new GameObject("DamagePopups"), "m_damagePopupPrefab", popup);

            var hero = new GameObject("Player") { tag = "Player" };
            hero.transform.position = new Vector3(0f, 0f, -12f);
            hero.AddComponent<BoxCollider>();
            hero.AddComponent<PlayerController>();
            player = Add<PlayerCharacter>(hero, "m_stats", Stats(150, 30), "m_faction", Faction.Player);
            hero.AddComponent<PlayerCombatController>();
            Add<CharacterHitbox>(Trigger("Hitbox", hero.transform, Vector3.up, new Vector3(1f, 2f, 1f)), "m_root", hero);
            sword = Trigger("Sword", hero.transform, new Vector3(0.5f, 1f, 0.5f), new Vector3(0.1f, 0.1f, 1f)).AddComponent<SwordStatus>();

            var target = new GameObject("TrainingDummy") { tag = "Enemy" };
            target.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            dummy = Add<Character>(target, "m_stats", Stats(100, 0), "m_faction", Faction.Neutral);
            Add<DropXP>(target, "m_amount", 120);
            Add<CharacterHitbox>(Trigger("Hitbox", target.transform, Vector3.up, new Vector3(1f, 2f, 1f)), "m_root", target);
            var training = Add<TrainingDummy>(target, "m_animator", target.AddComponent<Animator>(), "m_character", dummy,
                "m_renderer", target.AddComponent<MeshRenderer>(), "m_normalMaterial", Host.NewMaterial("Wood"),
                "m_combatMaterial", Host.NewMaterial("WoodHighlighted"), "m_resurectDelay", 3f);
            var sight = Trigger("Sight", target.transform, Vector3.zero, new Vector3(10f, 4f, 10f)).AddComponent<TrainingDummySight>();
            Host.AddPersistentListener(sight.m_onSightEnter, training, "OnPlayerInSight");
            Host.AddPersistentListener(sight.m_onSightExit, training, "OnPlayerOutOfSight");
        });

        var combat = player.GetComponent<PlayerCombatController>();
        combat.CombatStarted += () => Console.WriteLine($"[{Time.time:0.00}s] Combat started, target {combat.CurrentTarget.name}");
        combat.CombatEnded += () => Console.WriteLine($"[{Time.time:0.00}s] Combat ended");
        dummy.DamageTaken += (attacker, amount) => Console.WriteLine(
            $"[{Time.time:0.00}s] {attacker.name} hits the dummy for {amount} damage: health {dummy.Health}/{dummy.Stats.MaxHealth}");
        dummy.HealthDepleted += c => Console.WriteLine($"[{Time.time:0.00}s] The dummy falls");
        player.XPChanged += p => Console.WriteLine($"[{Time.time:0.00}s] Player XP {p.Experience} (level {player.Level}, next at {p.NextLevelExperience})");
        // The sword is in the player's hand: its hits count as the player's.
        sword.SetAttacker(player);

        Host.Run(0.5f);
        Console.WriteLine($"[{Time.time:0.00}s] The player walks up to the dummy");
        player.transform.position = new Vector3(0f, 0f, -2f);
        Host.Run(0.5f);

        Vector3 rest = sword.transform.localPosition;
        while (dummy.Health > 0)
        {
            // The swing's clip opens the collision window and carries the blade into the dummy.
            Host.AnimationEvent(sword.gameObject, "OnEnableCollision");
            sword.transform.position = dummy.transform.position + Vector3.up;
            Host.Step();
            Host.AnimationEvent(sword.gameObject, "OnDisableCollision");
            sword.transform.localPosition = rest;
            Host.Run(0.5f);
        }

        Host.RunUntil(() => dummy.Health > 0, 5f);
        Console.WriteLine($"[{Time.time:0.00}s] The dummy is back: health {dummy.Health}/{dummy.Stats.MaxHealth}, {(combat.IsInCombat ? "in combat" : "idle")}");
    }
}
