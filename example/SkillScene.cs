// The start, skills: the warrior touches the heavy smash button; its animation doubles the sword's hit on a
// training dummy and stuns it, and the skill cools down. The ranger and the mage stay locked: they are not bought.
using System;
using System.Collections.Generic;
using System.Reflection;
using Beldavik.Skills.Warrior;
using Beldavik.Tests;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class SkillScene
{
    static GameObject Box(string name, Transform parent, Vector3 localPosition, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    static CharacterStats Stats(int maxHealth)
    {
        var stats = new CharacterStats();
        stats.Reset();
        stats.MaxHealth = maxHealth;
        stats.MaxEnergy = 100;
        stats.PhysicalDamage = new IntRange(20, 20);
        stats.MagicalDamage = new IntRange(0, 0);
        return stats;
    }

    public static void Run()
    {
        Console.WriteLine("== Skills ==");
        Host.Reset();
        var factions = ScriptableObject.CreateInstance<FactionSettings>();
        typeof(FactionSettings).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(factions, null);
        Host.RegisterResource(RPGUtils.FACTION_SETTINGS_PATH, factions);
        var popup = Host.Prefab("DamagePopup", go => Add<DamagePopup>(go, "m_text", go.AddComponent<Text>()));

        // The skill asset with its one rank, as the editor makes them.
        var rank = ScriptableObject.CreateInstance<HeavySmash>();
        Host.Set(rank, "m_damageMultiplier", 100);
        Host.Set(rank, "m_stunDuration", 3f);
        Host.Set(rank, "m_chanceToStun", 100);
        Host.Set(rank, "m_stunRadius", 4f);
        Host.Set(rank, "m_enemyMask", (LayerMask)(1 << 9));
        var skill = ScriptableObject.CreateInstance<Skill>();
        Host.Set(skill, "m_id", 1);
        Host.Set(skill, "m_startUnlocked", true);
        Host.Set(skill, "m_energyCost", 25);
        Host.Set(skill, "m_cooldownTime", 8f);
        Host.Set(skill, "m_animationTrigger", "HeavySmash");
        Host.Set(skill, "m_ranks", new List<Skill.Rank> { new Skill.Rank { instance = rank } });
        var database = ScriptableObject.CreateInstance<SkillDatabaseAsset>();
        database.warriorSkills = new List<Skill> { skill };
        database.rangerSkills = new List<Skill>();
        database.mageSkills = new List<Skill>();

        PlayerCharacter player = null;
        PlayerClassManager classes = null;
        Character dummy = null;
        Animator dummyAnimator = null;
        SwordStatus sword = null;
        Host.Load(() =>
        {
            Add<DamagePopupManager>(new GameObject("DamagePopups"), "m_damagePopupPrefab", popup);
            new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();

            var hero = new GameObject("Player") { tag = "Player" };
            hero.transform.position = new Vector3(0f, 0f, -2f);
            // The controller asset's skill state: its start and end told to the player, the smash at mid-clip.
            var animator = hero.AddComponent<Animator>();
            var messages = ScriptableObject.CreateInstance<SendMessageOnState>();
            Host.Set(messages, "m_onEnterMessage", "OnSkillAnimationStart");
            Host.Set(messages, "m_onExitMessage", "OnSkillAnimationEnd");
            Host.AddState(animator, "Idle");
            Host.AddState(animator, "HeavySmash", 1.2f, false, null, messages);
            Host.AddAnimationEvent(animator, "HeavySmash", 0.5f, "OnSkillExecute");
            Host.AddTransition(animator, null, "HeavySmash", trigger: "HeavySmash");
            Host.AddTransition(animator, "HeavySmash", "Idle", onExit: true);
            hero.AddComponent<PlayerController>();
            sword = Box("Sword", hero.transform, new Vector3(0.5f, 1f, 0.5f), new Vector3(0.1f, 0.1f, 1f)).AddComponent<SwordStatus>();
            var warrior = new PlayerClass();
            Host.Set(warrior, "m_stats", Stats(150));
            warrior.weaponModels.Add(sword.gameObject);
            var ranger = new PlayerClass();
            Host.Set(ranger, "m_type", PlayerClassType.Ranger);
            classes = Add<PlayerClassManager>(hero, "m_warrior", warrior, "m_ranger", ranger);
            player = Add<PlayerCharacter>(hero, "m_faction", Faction.Player);
            hero.AddComponent<PlayerCombatController>();
            Add<SkillDatabase>(new GameObject("SkillDatabase"), "m_databaseAsset", database);

            var target = new GameObject("TrainingDummy") { tag = "Enemy" };
            target.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            dummy = Add<Character>(target, "m_stats", Stats(200), "m_faction", Faction.Neutral);
            Box("Hitbox", target.transform, Vector3.up, new Vector3(1f, 2f, 1f)).layer = 9;
            Add<CharacterHitbox>(target.transform.Find("Hitbox").gameObject, "m_root", target);
            dummyAnimator = target.AddComponent<Animator>();
            Add<TrainingDummy>(target, "m_animator", dummyAnimator, "m_character", dummy, "m_renderer", target.AddComponent<MeshRenderer>(),
                "m_resurectDelay", 3f);
        });
        sword.SetAttacker(player);
        // The skill manager's slots, with the heavy smash in the first.
        classes.InitializeSkills(4);
        classes.Warrior.skills[0] = skill;
        dummy.DamageTaken += (attacker, amount) => Console.WriteLine(
            $"[{Time.time:0.00}s] {attacker.name} hits the dummy for {amount} damage: health {dummy.Health}/{dummy.Stats.MaxHealth}");

        Vector3 rest = sword.transform.localPosition;
        for (int i = 0; i < 2; i++)
        {
            Console.WriteLine($"[{Time.time:0.00}s] The warrior touches Heavy Smash (energy {player.Energy}, cooldown {skill.Cooldown:0.0}s)"
                + (skill.Cooldown > 0f ? ": refused, it cools down; a plain swing" : ""));
            MobileInputAdapter.UseSkill(skill.ID);
            Host.Run(0.2f);
            // The swing's clip carries the blade into the dummy.
            sword.OnEnableCollision();
            sword.transform.position = dummy.transform.position + Vector3.up;
            Host.Step();
            sword.OnDisableCollision();
            sword.transform.localPosition = rest;
            Host.Run(1.2f);
            Console.WriteLine($"[{Time.time:0.00}s] Energy {player.Energy}, cooldown {skill.Cooldown:0.0}s, dummy {(dummyAnimator.GetBool("IsStunned") ? "stunned" : "not stunned")}");
        }

        Console.WriteLine($"[{Time.time:0.00}s] Switch to the ranger: {(classes.ChangeClass(PlayerClassType.Ranger) ? "done" : "refused, the class is not bought")}");
        Host.Reset();
    }
}
