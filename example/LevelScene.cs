// The start, the levels as the scene files hold them, built from the game's own components: the vale (the player's
// spawn, the hunter's camp with its herbs, a training dummy, a chest holding the crypt's key, a bandit, an archer, a
// mage and a deer, the crypt's door, a merchant, the horse's meadow with a river to swim through, a fence and a
// field of pooled carts, and a waystone) and the harbour (its waystone), with the player prefab that their spawners
// place, the item and skill databases' assets and the weapons, projectiles and the horse that Resources holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Beldavik.AI.Action;
using Beldavik.Customization;
using Beldavik.SceneManagement;
using Beldavik.Skills.Warrior;
using Beldavik.Tests;
using Beldavik.UI;
using Beldavik.UI.Mobile;
using PixelCrushers.DialogueSystem;
using RAIN.BehaviorTrees;
using RAIN.Core;
using RAIN.Entities;
using RAIN.Navigation.NavMesh;
using RAIN.Perception.Sensors;
using RAIN.Representation;
using TeamUtility.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Program;

/// <summary>
/// Builds the levels and their shared data: faction settings, weapon, projectile and horse prefabs,
/// the player prefab and the Vale and Harbour scenes; Items, Skills and Waystones are public so the
/// boot scene can fill its databases.
/// </summary>
public static class LevelScene
{
    /// <summary>
    /// Layer 9 for hitboxes: the dummy's and the enemies' hitbox children are moved to it, and
    /// Heavy Smash's enemy mask is 1 &lt;&lt; 9 = 512, so that mask covers only this layer.
    /// </summary>
    public const int HITBOXES = 9;
    /// <summary>
    /// One path names both the mount item's prefab and the resource registered under it, which
    /// keeps the two in step.
    /// </summary>
    const string HORSE = "Horses/Brown";

    /// <summary>
    /// Set by Register and read by Spawner, so a scene built before Register would get a null
    /// player prefab.
    /// </summary>
    static GameObject s_player;
    /// <summary>
    /// Made by the static initializer, before Register runs, and the same asset is given to every
    /// scene's skill database.
    /// </summary>
    static SkillDatabaseAsset s_skills = Skills();

    // ---------------------------------------------------------------------------------------------------- assets

    /// <summary>The item database's asset: 0 health potion, 1 energy potion, 2 the brown horse, 3 the crypt's key, 4 gold;
    /// 0 fists, 1 sword, 2 shield, 3 bow, 4 staff, 5 the archer's quiver, 6 the enemy mage's staff, 7 an iron helmet.</summary>
    public static ItemDatabaseAsset Items()
    {
        // Usable ids are the list positions 0 to 4; the start kit, the loot, the chest and the
        // shop refer to these items by number.
        var asset = ScriptableObject.CreateInstance<ItemDatabaseAsset>();
        // Item 1 has the HealthPotion type with energy 40 and no health; energyPotionItemID below
        // names it as the energy potion.
        asset.usableItems = new List<UsableItem> {
            new UsableItem { id = 0, name = "Health Potion", displayName = "Health Potion", type = UsableType.HealthPotion, health = 40, maxStackSize = 5, goldPrice = 10 },
            new UsableItem { id = 1, name = "Energy Potion", displayName = "Energy Potion", type = UsableType.HealthPotion, energy = 40, maxStackSize = 5, goldPrice = 10 },
            new UsableItem { id = 2, name = "Brown Horse", displayName = "Brown Horse", type = UsableType.Mount, mountPrefabPath = HORSE },
            new UsableItem { id = 3, name = "Crypt Key", displayName = "Crypt Key", type = UsableType.QuestItem, actorName = "Player", actorField = "HasCryptKey" },
            new UsableItem { id = 4, name = "Gold", displayName = "Gold", type = UsableType.Gold } };
        // Equipable ids run 0 to 7 in list order; the enemies' controllers name sword 1, shield 2,
        // bow 3, quiver 5 and staff 6.
        asset.equipableItems = new List<EquipableItem> {
            Sockets(new EquipableItem { id = 0, name = "Fists", type = EquipableType.Fists }),
            Weapon(1, "Sword", EquipableType.Sword, "Weapons/Sword", "hand_r", PlayerClassType.Warrior, 10),
            Weapon(2, "Shield", EquipableType.Shield, "Weapons/Shield", "hand_l", PlayerClassType.Warrior, 0),
            Weapon(3, "Bow", EquipableType.Bow, "Weapons/Bow", "hand_l", PlayerClassType.Ranger, 8),
            Weapon(4, "Staff", EquipableType.Staff, "Weapons/Staff", "hand_r", PlayerClassType.Mage, 8),
            Weapon(5, "Quiver", EquipableType.Quiver, "Weapons/Quiver", "spine", PlayerClassType.Ranger, 0, "Weapons/Arrows"),
            Weapon(6, "Bandit Staff", EquipableType.Staff, "Weapons/Staff", "hand_r", PlayerClassType.Mage, 0, "Spells/Bolt"),
            Sockets(new EquipableItem { id = 7, name = "Iron Helmet", displayName = "Iron Helmet", type = EquipableType.Helmet, armor = 5, goldPrice = 15 }) };
        asset.energyPotionItemID = 1;
        return asset;
    }

    /// <summary>An item's sockets, empty as the inspector saves an unset one.</summary>
    static EquipableItem Sockets(EquipableItem item)
    {
        // Only sockets still null are filled, so those Weapon sets are kept; for a weapon only the
        // secondary holster is filled here.
        item.primaryHandSocket = item.primaryHandSocket ?? new WeaponSocket();
        item.secondaryHandSocket = item.secondaryHandSocket ?? new WeaponSocket();
        item.primaryHolsterSocket = item.primaryHolsterSocket ?? new WeaponSocket();
        item.secondaryHolsterSocket = item.secondaryHolsterSocket ?? new WeaponSocket();
        return item;
    }

    /// <summary>
    /// Damage becomes a fixed range: the sword's 10 is IntRange(10, 10). Every weapon costs 20 gold
    /// and is restricted to its class; only the bolt-firing staff, item 6, is passive, and only the
    /// sword's hand socket is offset, 0.6 forward on z.
    /// </summary>
    static EquipableItem Weapon(int id, string name, EquipableType type, string model, string socket, PlayerClassType owner, int damage, string projectile = null)
    {
        return Sockets(new EquipableItem { id = id, name = name, displayName = name, type = type, weaponModelPath = model, projectilePrefabPath = projectile,
            restrictByClass = true, requiredClass = owner, physicalDamage = new IntRange(damage, damage), goldPrice = 20, isPassive = projectile == "Spells/Bolt",
            primaryHandSocket = new WeaponSocket { name = socket, positionOffset = type == EquipableType.Sword ? new Vector3(0f, 0f, 0.6f) : Vector3.zero },
            secondaryHandSocket = new WeaponSocket { name = "hand_l" }, primaryHolsterSocket = new WeaponSocket { name = "spine" } });
    }

    /// <summary>The skill database's asset: the warrior's Heavy Smash (0) and Slasher (1), the ranger's Deadly Shot and
    /// the mage's Healing Spell, each of one rank.</summary>
    public static SkillDatabaseAsset Skills()
    {
        var asset = ScriptableObject.CreateInstance<SkillDatabaseAsset>();
        // Skill ids count from 0 within each class's list. Heavy Smash has a damage multiplier of
        // 100, a stun chance of 100 lasting 3 s within 4 m, and its mask reaches only the hitbox
        // layer.
        asset.warriorSkills = new List<Skill> {
            Skill(0, "HeavySmash", 30, 6f, Asset<HeavySmash>("m_damageMultiplier", 100, "m_stunDuration", 3f, "m_chanceToStun", 100, "m_stunRadius", 4f,
                "m_enemyMask", (LayerMask)(1 << HITBOXES))),
            Skill(1, "Slasher", 20, 4f, Asset<Slasher>("m_damageMultiplier", 50)) };
        asset.rangerSkills = new List<Skill> { Skill(0, "DeadlyShot", 30, 10f, Asset<Beldavik.Skills.Ranger.DeadlyShot>()) };
        asset.mageSkills = new List<Skill> { Skill(0, "HealingSpell", 30, 10f, Asset<Beldavik.Skills.Mage.HealingSpell>()) };
        return asset;
    }

    /// <summary>
    /// Wraps one rank instance in a skill that starts unlocked; the trigger string names both the
    /// rank and m_animationTrigger, and the player's animator has states for HeavySmash and
    /// Slasher.
    /// </summary>
    static Skill Skill(int id, string trigger, int energy, float cooldown, SkillInstance rank)
    {
        rank.name = trigger;
        return Asset<Skill>("m_id", id, "m_startUnlocked", true, "m_energyCost", energy, "m_cooldownTime", cooldown, "m_animationTrigger", trigger,
            "m_ranks", new List<Skill.Rank> { new Skill.Rank { instance = rank } });
    }

    /// <summary>The faction table: bandits fight the player; the deer is prey, neutral to all.</summary>
    static FactionSettings Factions()
    {
        // Each of the three tables becomes an array of 13 masks of 13 flags, all false at first,
        // built through reflection because Mask is a nonpublic nested type.
        var settings = ScriptableObject.CreateInstance<FactionSettings>();
        // If no nested type of that name is found this yields null, and Array.CreateInstance then
        // throws.
        Type maskType = typeof(FactionSettings).GetNestedType("Mask", BindingFlags.NonPublic);
        foreach (string table in new[] { "m_conflictMasks", "m_allianceMasks", "m_neutralityMasks" })
        {
            Array masks = Array.CreateInstance(maskType, 13);
            for (int i = 0; i < 13; i++) masks.SetValue(Set(Activator.CreateInstance(maskType), "data", new bool[13]), i);
            Host.Set(settings, table, masks);
        }
        // Only the conflict table is set, both ways round, so the player–bandit pair holds from
        // either side; the alliance and neutrality tables stay all false, as does every flag of
        // the deer's faction.
        Array conflicts = Host.Get<Array>(settings, "m_conflictMasks");
        int player = FactionUtils.GetFactionIndex(Faction.Player), bandit = FactionUtils.GetFactionIndex(Faction.Bandit);
        Host.Get<bool[]>(conflicts.GetValue(player), "data")[bandit] = true;
        Host.Get<bool[]>(conflicts.GetValue(bandit), "data")[player] = true;
        return settings;
    }

    public static void Register()
    {
        // The settings are stored under the path RPGUtils names.
        Host.RegisterResource(RPGUtils.FACTION_SETTINGS_PATH, Factions());
        Host.RegisterResource("Weapons/Sword", Host.Prefab("Sword", go =>
        {
            // The sword's box runs 1.2 along z, and the sword item's hand socket sits 0.6 forward,
            // half that length.
            Box(go, Vector3.zero, new Vector3(0.1f, 0.1f, 1.2f), true);
            Set(go.AddComponent<SwordStatus>(), "m_trail", Child(go, "Trail", Vector3.zero));
        }));
        Host.RegisterResource("Weapons/Shield", Host.Prefab("Shield", go => { Box(go, Vector3.zero, new Vector3(0.6f, 0.6f, 0.1f), true); go.AddComponent<ShieldStatus>(); }));
        // The bow's BowIK takes its "String" child's transform.
        Host.RegisterResource("Weapons/Bow", Host.Prefab("Bow", go => Add<BowIK>(go, "m_string", Child(go, "String", Vector3.zero).transform)));
        Host.RegisterResource("Weapons/Staff", Host.Prefab("Staff", null));
        Host.RegisterResource("Weapons/Quiver", Host.Prefab("Quiver", null));
        // The paths stored are the outer pool holders, the same paths the quiver and bandit staff
        // items name as projectiles.
        Host.RegisterResource("Weapons/Arrows", Projectile("Arrow", 12f));
        Host.RegisterResource("Spells/Bolt", Projectile("Bolt", 8f));
        Host.RegisterResource(HORSE, HorsePrefab());
        // Built after the weapon resources are in place, and before any scene is built, because
        // Spawner reads it.
        s_player = PlayerPrefab();

        Host.RegisterScene("Vale", Vale);
        // The harbour's only spawn is "Harbour Waystone", the location fast travel point 2 names.
        Host.RegisterScene("Harbour", () =>
        {
            Ground();
            Spawner("Harbour", ("Harbour Waystone", new Vector3(0f, 0f, 5f)));
        });
    }

    /// <summary>A shot's prefab: the pool's holder and the flying arrow or bolt it makes, hurting whom it meets.</summary>
    static GameObject Projectile(string name, float speed)
    {
        var shot = Host.Prefab(name, go =>
        {
            // The inner shot: a 0.1 sphere flying forward at the given speed, 12 for arrows and 8
            // for bolts, with a lifespan of 3 on its pooled component.
            Add<PooledProjectile>(go, "m_lifespan", 3f);
            var sphere = go.AddComponent<SphereCollider>();
            sphere.radius = 0.1f;
            sphere.isTrigger = true;
            Add<ArrowController>(go, "m_direction", Vector3.forward, "m_speed", speed);
            go.AddComponent<ProjectileStatus>();
        });
        // The outer prefab is named with an added "s" and holds the shot as its template; this
        // outer one is what Register stores.
        return Host.Prefab(name + "s", go => Add<CombatProjectile>(go, "m_projectileTemplate", shot));
    }

    // ---------------------------------------------------------------------------------------------------- the player

    static StateMachineBehaviour Script<T>(params object[] fields) where T : StateMachineBehaviour { return Set(ScriptableObject.CreateInstance<T>(), fields); }

    /// <summary>The player's prefab: the humanoid on its motor, its three classes (each a model with its hand sockets),
    /// its combat, inventory, skills and start kit, the camera that follows it and the HUD with the touch controls.</summary>
    static GameObject PlayerPrefab()
    {
        return Host.Prefab("Player", go =>
        {
            go.tag = "Player";
            Host.Set(go.AddComponent<CharacterController>(), "m_center", Vector3.up);
            var a = go.AddComponent<Animator>();
            // GravityWeight starts at 1.
            a.SetFloat("GravityWeight", 1f);
            // Locomotion: the stick's lean walks the player forward, back and to the sides by the clips' root motion.
            var moves = new (string, Vector3, Func<Animator, bool>)[] {
                ("Idle", Vector3.zero, x => Mathf.Abs(x.GetFloat("MoveVertical")) < 0.5f && Mathf.Abs(x.GetFloat("MoveHorizontal")) < 0.5f),
                ("Forward", new Vector3(0f, 0f, 3f), x => x.GetFloat("MoveVertical") >= 0.5f),
                ("Back", new Vector3(0f, 0f, -2f), x => x.GetFloat("MoveVertical") <= -0.5f),
                ("Right", new Vector3(2f, 0f, 0f), x => Mathf.Abs(x.GetFloat("MoveVertical")) < 0.5f && x.GetFloat("MoveHorizontal") >= 0.5f),
                ("Left", new Vector3(-2f, 0f, 0f), x => Mathf.Abs(x.GetFloat("MoveVertical")) < 0.5f && x.GetFloat("MoveHorizontal") <= -0.5f) };
            // Each locomotion state loops for 1 s and moves by its root motion: 3 forward, 2 back,
            // 2 to either side.
            foreach (var (state, velocity, _) in moves)
            {
                Host.AddState(a, state, 1f, true);
                Host.SetRootMotion(a, state, velocity);
            }
            // Every ordered pair of distinct states gets a transition guarded by the destination's
            // condition, 5 × 4 = 20 in all. Vertical lean wins: with vertical 0.7 and horizontal
            // 0.8 only Forward's condition holds, and a lean of exactly 0.5 counts as a move
            // because the tests use >= and <=.
            foreach (var (from, _, _) in moves)
                foreach (var (to, _, when) in moves)
                    if (from != to) Host.AddTransition(a, from, to, condition: when);
            // The sword's swing opens the right hand's weapon; the skills tell the player their start, act and end.
            Host.AddState(a, "Attack", 0.6f);
            // The sword window runs from 0.3 s to 0.6 s, the clip's end, and each event passes 1.
            Host.AddAnimationEvent(a, "Attack", 0.3f, "OnEnableSwordCollision", 1);
            Host.AddAnimationEvent(a, "Attack", 0.6f, "OnDisableSwordCollision", 1);
            Host.AddTransition(a, null, "Attack", trigger: "Attack");
            Host.AddState(a, "Draw", 0.3f);
            Host.AddTransition(a, null, "Draw", trigger: "EnterCombat");
            Host.AddState(a, "Sheathe", 0.3f);
            Host.AddTransition(a, null, "Sheathe", trigger: "EnterExploration");
            foreach (string skill in new[] { "HeavySmash", "Slasher" })
            {
                // Each skill clip lasts 1.2 s; its behaviour sends OnSkillAnimationStart on
                // entering and OnSkillAnimationEnd on leaving, the sword window runs 0.3 to 0.45
                // s, and OnSkillExecute fires at 0.5 s, after the window has closed.
                Host.AddState(a, skill, 1.2f, false, null, Script<SendMessageOnState>("m_onEnterMessage", "OnSkillAnimationStart", "m_onExitMessage", "OnSkillAnimationEnd"));
                Host.AddAnimationEvent(a, skill, 0.3f, "OnEnableSwordCollision", 1);
                Host.AddAnimationEvent(a, skill, 0.45f, "OnDisableSwordCollision", 1);
                Host.AddAnimationEvent(a, skill, 0.5f, "OnSkillExecute");
                Host.AddTransition(a, null, skill, trigger: skill);
            }
            // These one-shot states go back to Idle as they end.
            foreach (string state in new[] { "Attack", "Draw", "Sheathe", "HeavySmash", "Slasher" }) Host.AddTransition(a, state, "Idle", onExit: true);

            Add<HumanoidMotor>(go, "m_gravity", 20f, "m_jumpHeight", 1f, "m_terminalVelocity", 50f);
            go.AddComponent<GravityWeightAdapter>();
            // The HUD is built first because the controller takes it as m_ui.
            var hud = Hud(go);
            var player = Add<PlayerHumanoidController>(go, "m_ui", hud, "m_projectileSocket", Child(go, "hand_socket", new Vector3(0.3f, 1.4f, 0.3f)).transform);
            Add<PlayerClassManager>(go, "m_warrior", Class(go, player, PlayerClassType.Warrior), "m_ranger", Class(go, player, PlayerClassType.Ranger),
                "m_mage", Class(go, player, PlayerClassType.Mage));
            Add<PlayerCharacter>(go, "m_faction", Faction.Player);
            go.AddComponent<PlayerCombatController>();
            go.AddComponent<PlayerBreathController>();
            // Two pages of 8 slots give 16 slots at the start.
            Add<Inventory>(go, "m_startPageCount", 2, "m_maxSlotsPerPage", 8, "m_lootBagPrefab", Host.Prefab("LootBag", bag =>
            {
                Box(bag, Vector3.zero, new Vector3(1f, 1f, 1f), true);
                bag.AddComponent<ItemContainer>();
            }));
            go.AddComponent<SkillManager>();
            // The start kit: the brown horse, item 2, as mount, two health potions, equipables 1
            // to 4 in the bag, and per class the warrior's sword and shield, the ranger's bow and
            // the mage's staff; the quiver, item 5, is not among them.
            var kit = go.AddComponent<AssignStartInventoryToPlayer>();
            kit.mountID = 2;
            kit.usableItems = new[] { new AssignStartInventoryToPlayer.UsableItem { id = 0, stackSize = 2 } };
            kit.equipableItems = new[] { 1, 2, 3, 4 };
            kit.warriorEquipment = new[] { new AssignStartInventoryToPlayer.EquipableItem { equipSlot = PlayerEquipSlotType.Weapon, id = 1 },
                new AssignStartInventoryToPlayer.EquipableItem { equipSlot = PlayerEquipSlotType.Shield, id = 2 } };
            kit.rangerEquipment = new[] { new AssignStartInventoryToPlayer.EquipableItem { equipSlot = PlayerEquipSlotType.Weapon, id = 3 } };
            kit.mageEquipment = new[] { new AssignStartInventoryToPlayer.EquipableItem { equipSlot = PlayerEquipSlotType.Weapon, id = 4 } };
            var skills = go.AddComponent<AssignStartSkillsToPlayer>();
            // Indexes into each class's list in the skill asset: the warrior gets Heavy Smash and
            // Slasher, the ranger Deadly Shot, the mage Healing Spell.
            skills.warriorSkills = new[] { 0, 1 };
            skills.rangerSkills = new[] { 0 };
            skills.mageSkills = new[] { 0 };
            // A 1×2×1 box raised by one, whose m_root points back at the player.
            Add<CharacterHitbox>(Box(Child(go, "Hitbox", Vector3.zero), Vector3.up, new Vector3(1f, 2f, 1f), true).gameObject, "m_root", go);
            Child(go, "Entity", Vector3.zero).AddComponent<EntityRig>();
            Child(go, "hit_marker", new Vector3(0f, 1.4f, 0f));

            // The camera behind the player: it shakes by its profiles and its view distance is the console's.
            var camera = Child(go, "Main Camera", new Vector3(0f, 2f, -5f));
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            Add<SimpleRpgCamera>(camera).target = go.transform;
            // One profile, "SwordShake": intensity 4π, duration 0.5, distance 0.02, decay 0.5.
            Host.Set(camera.AddComponent<CameraShake>(), "_profiles", new[] { new CameraShake.Profile { name = "SwordShake", shakeIntensity = 4f * Mathf.PI,
                shakeDuration = 0.5f, shakeDistance = 0.02f, shakeDecay = 0.5f } });
            camera.AddComponent<ViewDistanceController>();
        });
    }

    /// <summary>A class: its stats, and its model holding the hand and spine sockets the equipment goes in.</summary>
    static PlayerClass Class(GameObject player, PlayerController controller, PlayerClassType type)
    {
        var stats = new CharacterStats();
        // Reset first, then overwritten, so every class gets the same 200 health, 100 energy,
        // 20–24 physical damage and regeneration 5.
        stats.Reset();
        Set(stats, "m_maxHealth", 200, "m_maxEnergy", 100, "m_physicalDamage", new IntRange(20, 24), "m_magicalDamage", new IntRange(0, 0), "m_energyRegenRate", 5);
        // Named from the enum value, e.g. "WarriorModel".
        var model = Child(player, type + "Model", Vector3.zero);
        model.AddComponent<RuntimeAvatarGenerator>();
        var settings = model.AddComponent<AvatarPrefabSettings>();
        settings.model = model;
        // Socket order hand_r, hand_l, spine; these names match the sockets the weapon items name.
        settings.weaponSockets = new[] { Child(model, "hand_r", new Vector3(0.3f, 1f, 0.4f)).transform, Child(model, "hand_l", new Vector3(-0.3f, 1f, 0.4f)).transform,
            Child(model, "spine", new Vector3(0f, 1.3f, -0.2f)).transform };
        settings.mouthSocket = Child(model, "mouth", new Vector3(0f, 1.6f, 0.1f)).transform;
        return Set(new PlayerClass { model = model, avatarProperties = settings, controller = controller }, "m_type", type, "m_stats", stats);
    }

    /// <summary>The HUD: the prompt, notifications and the quest tracker, the bars, the touch buttons, and the pause menu.</summary>
    static GameObject Hud(GameObject player)
    {
        var hud = Child(player, "HUD", Vector3.zero);
        var tracker = Add<QuestTracker>(Child(hud, "Quests", Vector3.zero), "m_text", Child(hud, "Quest text", Vector3.zero).AddComponent<Text>());
        var prompt = Child(hud, "Prompt", Vector3.zero);
        // The prompt starts inactive.
        prompt.SetActive(false);
        Add<UIInterface>(hud, "m_interactPrompt", prompt, "m_interactMessage", Child(prompt, "Message", Vector3.zero).AddComponent<Text>(),
            "m_notification", Child(hud, "Notification", Vector3.zero).AddComponent<Text>(), "m_questTracker", tracker);
        hud.AddComponent<UpdateQuestTracker>();
        // The HUD fades in and its bars slide in from below as it shows (the LT tweens).
        hud.AddComponent<CanvasGroup>().alpha = 0f;
        // A straight line from (0, 0) to (1, 1), shared by the HUD's tweens.
        var ease = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        Add<LTFadeIn>(hud, "time", 0.5f, "delay", 1f, "easing", ease, "playOnStart", true);
        // The level's name shows as the HUD comes, then fades out.
        var title = Child(hud, "Title", Vector3.zero);
        title.AddComponent<Text>().text = "The Vale";
        title.AddComponent<CanvasGroup>();
        // The title starts visible and fades from 2 s to 2.5 s, after the HUD has faded in.
        Add<LTFadeOut>(title, "time", 0.5f, "delay", 2f, "easing", ease, "playOnStart", true);
        var bars = Child(hud, "Bars", Vector3.zero);
        bars.AddComponent<RectTransform>();
        // The bars move up by 60 over 0.5 s after the same 1 s delay as the HUD's fade.
        Add<LTMoveByUI>(bars, "amount", new Vector2(0f, 60f), "time", 0.5f, "delay", 1f, "easing", ease, "playOnStart", true);
        Child(bars, "Health", Vector3.zero).AddComponent<Image>().gameObject.AddComponent<HealthBar>();
        Child(bars, "Energy", Vector3.zero).AddComponent<Image>().gameObject.AddComponent<EnergyBar>();
        Child(bars, "XP", Vector3.zero).AddComponent<Image>().gameObject.AddComponent<XPBar>();

        var touch = Child(hud, "Mobile_UI", Vector3.zero);
        Touch<AttackButton>(touch, "Attack", "Attack");
        Touch<DrawWeaponButton>(touch, "Draw", "SheatheWeapon");
        Set(Touch<AvatarButton>(touch, "Avatar", "CyclePlayerClass"), "m_icon", Child(touch, "AvatarIcon", Vector3.zero).AddComponent<Image>());
        Touch<GallopingButton>(touch, "Gallop", "ToggleGalloping");
        Touch<DismountButton>(touch, "Dismount", "Dismount");
        // Pause is given no method, so Touch adds no listener; this one calls Simulate with
        // "PauseMenu", a remote button in the input manager's Touch configuration. The Find
        // reaches the same script Touch returned.
        Host.AddPersistentListener(Touch<UISimulateInput>(touch, "Pause", null).GetComponent<Button>().onClick, touch.transform.Find("Pause").GetComponent<UISimulateInput>(), "Simulate", "PauseMenu");

        // The pause menu: its home screen with the way back to the main menu.
        var stack = Child(hud, "PauseMenu", Vector3.zero).AddComponent<MenuStateMachine>();
        // Wired first, then its id and machine are set.
        var dialog = Set(Wire(Child(stack.gameObject, "UIDialogBox", Vector3.zero).AddComponent<UIDialogBox>()), "m_id", "UIDialogBox", "m_stateMachine", stack);
        var home = Child(stack.gameObject, "UIPauseMenuHome", Vector3.zero);
        var pause = Add<UIPauseMenuHome>(home, "m_id", "UIPauseMenuHome", "m_rootPanel", Child(home, "panel", Vector3.zero), "m_menuStateMachine", stack,
            "m_dialogBox", dialog, "m_mainMenuScene", "MainMenu", "m_stackFlags", MenuStackFlags.HideAndDontUpdate);
        // The "panel" child made just above as the pause home's root panel.
        Transform panel = home.transform.Find("panel");
        Set(pause, "m_saveGameButton", Button(panel, "Save", pause, "ShowSaveGameScreen"));
        Button(panel, "Resume", pause, "Close");
        Button(panel, "Main menu", pause, "Quit");
        // Its save screen: the list of saves (an empty slot first), the save button and the popup that names the save.
        var naming = Set(Wire(Child(stack.gameObject, "UISaveNamePopup", Vector3.zero).AddComponent<UISaveNamePopup>()), "m_id", "UISaveNamePopup", "m_stateMachine", stack);
        var saves = Child(stack.gameObject, "UISaveGameMenu", Vector3.zero);
        // A template kept inactive and passed below as m_saveEntryTemplate.
        var entry = Wire(Child(saves, "Save slot", Vector3.zero).AddComponent<UISaveGameEntry>());
        entry.gameObject.SetActive(false);
        var list = Add<UISaveGameMenu>(saves, "m_id", "UISaveGameMenu", "m_rootPanel", Child(saves, "panel", Vector3.zero), "m_dialogBox", dialog, "m_saveNamePopup", naming,
            "m_saveEntryTemplate", entry.gameObject, "m_saveEntryRoot", Child(saves, "Slots", Vector3.zero).transform,
            "m_timePlayedLabel", Child(Child(saves, "Time played", Vector3.zero), "Label", Vector3.zero).AddComponent<Text>());
        // The Save game and Back buttons go into the save menu's panel.
        Set(list, "m_saveButton", Button(saves.transform.Find("panel"), "Save game", list, "SaveGame"));
        Button(saves.transform.Find("panel"), "Back", list, "GoBack");
        Wire(list);
        // The pause home's save event pushes the save menu; the save menu's back event pops it.
        Host.AddPersistentListener(Host.Get<UnityEvent>(pause, "m_onShowSaveGameScreen"), stack, "PushState", "UISaveGameMenu");
        Host.AddPersistentListener(Host.Get<UnityEvent>(list, "m_onGoBack"), stack, "PopState");
        // Four states, the pause home first.
        Host.Set(stack, "m_states", new MenuState[] { pause, dialog, list, naming });
        return hud;
    }

    /// <summary>A touch button of the HUD with its script, whose method the button's click calls.</summary>
    static T Touch<T>(GameObject parent, string name, string method) where T : MonoBehaviour
    {
        var go = Child(parent, name, Vector3.zero);
        var script = go.AddComponent<T>();
        var button = go.AddComponent<Button>();
        // A null method leaves the click unwired for the caller.
        if (method != null) Host.AddPersistentListener(button.onClick, script, method);
        return script;
    }

    // ---------------------------------------------------------------------------------------------------- the vale

    static void Ground()
    {
        // The vale's ground: flat, but a river crosses it from z 92 to 112, its bed 3 m down.
        Host.SetTerrainHeight(new GameObject("Terrain").AddComponent<Terrain>(), (x, z) => -Mathf.Clamp(0.6f * (10f - Mathf.Abs(z - 102f)), 0f, 3f));
        // The solid ground the casts find, on both banks (layer 8, which the horse's spawn check leaves out).
        Box(new GameObject("Near bank") { layer = 8 }, new Vector3(100f, -1f, 35f), new Vector3(300f, 2f, 110f), false);
        // Centre ± half size: the near bank spans z −20 to 90 and this one 114 to 250, leaving a
        // gap from 90 to 114 over the river's dip; both tops sit at y 0, centre −1 and height 2.
        Box(new GameObject("Far bank") { layer = 8 }, new Vector3(100f, -1f, 182f), new Vector3(300f, 2f, 136f), false);
        Add<DamagePopupManager>(new GameObject("DamagePopups"), "m_damagePopupPrefab", Host.Prefab("DamagePopup", go => Add<DamagePopup>(go, "m_text", go.AddComponent<Text>())));
        // One configuration, "Touch", with two remote axes and three remote buttons; "PauseMenu"
        // is the name the HUD's pause button simulates.
        Add<InputManager>(new GameObject("Input"), "inputConfigurations", new List<InputConfiguration> { new InputConfiguration { name = "Touch",
            axes = new List<AxisConfiguration> { new AxisConfiguration { name = "Horizontal", type = InputType.RemoteAxis },
                new AxisConfiguration { name = "Vertical", type = InputType.RemoteAxis }, new AxisConfiguration { name = "JumpDodgeKick", type = InputType.RemoteButton },
                new AxisConfiguration { name = "HorseSpeedToggle", type = InputType.RemoteButton }, new AxisConfiguration { name = "PauseMenu", type = InputType.RemoteButton } } } });
        var snapshot = new GameObject("SnapshotCamera");
        // Save screenshots are 320×180.
        Add<Beldavik.Saving.SaveSnapshotCamera>(snapshot, "m_camera", snapshot.AddComponent<Camera>(), "m_screenshotWidth", 320, "m_screenshotHeight", 180);
        new GameObject("Touches").AddComponent<SimulateInput>();
        // Vale finds this Sequencer with FindObjectOfType, so Ground must run before that lookup.
        new GameObject("Sequencer").AddComponent<Sequencer>();
        // Spawn distance 3, respawn distance 20, spawn radius 1.
        Add<HorseManager>(new GameObject("Horses"), "m_spawnDistance", 3f, "m_respawnDistance", 20f, "m_spawnRadius", 1f);
    }

    /// <summary>The spawner that places the player prefab at a named spawn location of its collection.</summary>
    static void Spawner(string scene, params (string, Vector3)[] locations)
    {
        var spawns = new GameObject("Spawns").AddComponent<SpawnCollection>();
        // Each location becomes a child of the collection, named and placed by its tuple.
        foreach (var (name, position) in locations) Child(spawns.gameObject, name, position);
        // The first tuple's name is the spawn location; StartSceneName is "Vale" for either scene.
        Add<PlayerSpawner>(new GameObject("PlayerSpawner"), "m_playerPrefab", s_player, "m_spawnCollection", spawns, "m_spawnLocation", locations[0].Item1,
            "StartSceneName", "Vale");
        // The skills' ranks take the player as they are created: the database wakes after the spawner has placed it.
        Add<SkillDatabase>(new GameObject("Skills"), "m_databaseAsset", s_skills);
    }

    /// <summary>A trigger zone relaying who walks in to the targets' methods, as the inspector wires them; it floats
    /// half a metre up, off the ground's collider.</summary>
    static RedirectTriggerEvent Zone(string name, Vector3 position, Vector3 size, params (UnityEngine.Object, string, object)[] onEnter)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        // The box centre sits 0.5 + height / 2 up: for a height of 2 the centre is 1.5 and the box
        // spans 0.5 to 2.5.
        Box(go, new Vector3(0f, 0.5f + size.y / 2f, 0f), size, true);
        // Both events are created empty; only the enter event gets listeners here.
        var zone = Add<RedirectTriggerEvent>(go, "m_onTriggerEnter", new RedirectTriggerEvent.TriggerEvent(), "m_onTriggerExit", new RedirectTriggerEvent.TriggerEvent());
        // Each tuple is a target, a method name and an argument, in that order.
        foreach (var (target, method, argument) in onEnter) Host.AddPersistentListener(Host.Get<UnityEventBase>(zone, "m_onTriggerEnter"), target, method, argument);
        return zone;
    }

    static void Vale()
    {
        Ground();
        // The player starts at the origin; the waystone spawn at z 132 is 4 beyond the stone at
        // 128.
        Spawner("Vale", ("Start", Vector3.zero), ("Vale Waystone", new Vector3(0f, 0f, 132f)));
        Add<CombatMusic>(new GameObject("CombatMusic"), "m_combatPlaylistNames", new[] { "Combat" }, "m_explorationPlaylistName", "Exploration");
        var sequencer = UnityEngine.Object.FindObjectOfType<Sequencer>();
        // The 4×4 road zone sits on the origin, where the player spawns; its sequence fades the
        // playlist and switches to Exploration.
        Zone("Road", Vector3.zero, new Vector3(4f, 2f, 4f), (sequencer, "PlaySequence", "MAFadePlaylist(0.5, 1); MAChangePlaylist(Exploration)"));

        // The hunter's camp: walking in plays its music and gives the quest; his herbs count it up.
        var hunter = new GameObject("Hunter");
        hunter.transform.position = new Vector3(-3f, 0f, 8f);
        // The condition lets RunLua set the quest only while Item["Herbs"] is nil, so walking into
        // the camp again does not reset it.
        var quest = Add<RunLuaCode>(hunter, "m_luaCode", "Item[\"Herbs\"] = { State = \"active\", Description = \"Gather 2 healing herbs for the hunter\" }",
            "m_condition", new Condition { luaConditions = new[] { "Item[\"Herbs\"] == nil" } });
        // Each harvest adds 1 to herbsGathered up to 2; reaching 2 shows the alert and runs the
        // Lua that marks the quest a success.
        var herbs = Add<IncrementQuestVariable>(hunter, "variableName", "herbsGathered", "increment", 1, "maxValue", 2,
            "alertMessageOnMax", "The hunter's herbs are gathered", "runLua", true, "luaCodeOnMax", "Item[\"Herbs\"].State = \"success\"");
        // Entering the 6-wide camp zone at z 7 both starts the quest and switches to the Camp
        // playlist.
        Zone("Camp", new Vector3(0f, 0f, 7f), new Vector3(6f, 2f, 2f), (quest, "RunLua", null), (sequencer, "PlaySequence", "MAChangePlaylist(Camp)"));
        for (int i = 0; i < 2; i++)
        {
            var herb = new GameObject("Herb " + (i + 1));
            // Herbs stand at z 10 and 12.5.
            herb.transform.position = new Vector3(0f, 0f, 10f + 2.5f * i);
            Box(herb, Vector3.up, new Vector3(1f, 2f, 1f), true);
            var plant = herb.AddComponent<HealingPlant>();
            // Each herb's harvest calls Increment, so the two herbs reach the maximum of 2.
            Host.AddPersistentListener(Host.Get<UnityEvent>(plant, "m_onHarvest"), herbs, "Increment");
        }

        TrainingDummy(new Vector3(0f, 0f, 20f));
        Chest(new Vector3(3f, 0f, 26f));

        // The bandits' camp: a swordsman comes at the player, an archer and a mage shoot from behind; a deer grazes by.
        var blocks = Asset<AnimationSyncLookup>("m_entries", new[] { new AnimationSyncLookup.Entry { clipID = "Overhead", id = 1 } });
        // 120 health, sight 8; Enemy defaults to the Bandit faction.
        var bandit = Enemy("Bandit", new Vector3(0f, 0f, 40f), 120, 8f);
        // The selector tries the isDead constraint first, then the attack sequence, which needs
        // the opponent within 1.6, swings and waits 1 to 1.5 s, and last the move toward the
        // opponent.
        Brain(bandit, new SelectorNode().With(
            new ConstraintNode { Constraint = new Expression("isDead") },
            new SequencerNode().With(
                new HitRangeCheck { DistanceToTarget = new Expression("distanceToOpponent"), HitRange = new Expression("1.6"), ReturnImmediately = new Expression("true") },
                new SwordAttack { FaceTarget = new Expression("opponent"), TransitionLength = new Expression("0.1") },
                new RandomTimer { MinTime = new Expression("1"), MaxTime = new Expression("1.5") }),
            new MoveNode { MoveTarget = new Expression("opponent") }), new AISharedStatusModule(), new AIMeleeCombatModule());
        // The attack lasts 0.6 s, with the sword collision events at 0.4 s and 0.7 s.
        Animator a = Fighter(bandit, "Attack", 0.6f, ("OnEnableSwordCollision", 0.4f, 1), ("OnDisableSwordCollision", 0.7f, 1));
        // Block lasts 0.5 s, toggles IsBlocking, raises OnBlockingStart at 0.05 and OnBlockingEnd
        // at 0.95, and returns to Idle as it ends.
        Host.AddState(a, "Block", 0.5f, false, null, Script<ToggleParameterOnState>("m_parameterName", "IsBlocking"));
        Host.AddAnimationEvent(a, "Block", 0.05f, "OnBlockingStart");
        Host.AddAnimationEvent(a, "Block", 0.95f, "OnBlockingEnd");
        Host.AddTransition(a, null, "Block", trigger: "Block");
        Host.AddTransition(a, "Block", "Idle", onExit: true);
        // Sword 1 and shield 2; the sockets are the enemy's own hand_r, hand_l and spine children.
        Add<AIControllerMelee>(bandit.gameObject, "m_swordItemID", 1, "m_shieldItemID", 2, "m_attackToBlockLookup", blocks, "m_weaponSockets", Sockets(bandit));
        // One health potion and exactly 20 gold, min and max being equal.
        Add<DropLoot>(bandit.gameObject, "m_entries", new List<DropLoot.LootEntry> { new DropLoot.LootEntry { itemType = ItemType.Usable, itemID = 0, quantity = 1 } });
        Add<DropGold>(bandit.gameObject, "m_minGold", 20, "m_maxGold", 20);

        // A curve flat at 0 from 0 to 30, the accuracy both shooters take.
        var exact = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(30f, 0f));
        // 60 health, sight 20; no behaviour tree, only the custom modules.
        var archer = Enemy("Archer", new Vector3(2.5f, 0f, 52f), 60, 20f);
        Brain(archer, null, new AISharedStatusModule(), new AIEnemyRangedCombatModule());
        // Shoot lasts 2 s: the projectile is made at 0.1, the string drawn from 0.2 to 0.7 and the
        // shot fired at 0.75.
        Fighter(archer, "Shoot", 2f, ("OnInstantiateProjectile", 0.1f, null), ("OnDrawBowStringBegin", 0.2f, null), ("OnDrawBowStringEnd", 0.7f, null), ("OnFireProjectile", 0.75f, null));
        Add<AIControllerRanged>(archer.gameObject, "m_weaponItemID", 3, "m_quiverItemID", 5, "m_accuracy", exact, "m_weaponSockets", Sockets(archer));
        archer.gameObject.AddComponent<AIAimController>();
        var mage = Enemy("Mage", new Vector3(-2.5f, 0f, 52f), 60, 20f);
        Brain(mage, null, new AISharedStatusModule(), new AIMagicCombatModule());
        // Cast lasts 2.5 s: the projectile is made at 0.2 and fired at 0.8.
        Fighter(mage, "Cast", 2.5f, ("OnInstantiateProjectile", 0.2f, null), ("OnFireProjectile", 0.8f, null));
        // Item 6, the staff whose projectile is the bolt.
        Add<AIControllerMagic>(mage.gameObject, "m_weaponItemID", 6, "m_accuracy", exact, "m_weaponSockets", Sockets(mage));
        // 150 XP for each of the three bandits.
        foreach (Character enemy in new[] { bandit, archer, mage }) Add<DropXP>(enemy.gameObject, "m_amount", 150);

        // A 200 × 300 nav mesh area.
        Add<NavMeshRig>(new GameObject("Meadow"), "m_size", new Vector3(200f, 0f, 300f));
        // 40 health, sight 6, in the prey faction, which has no flags set in the faction table.
        var deer = Enemy("Deer", new Vector3(0f, 0f, 58f), 40, 6f, Faction.Prey_SavanaAnimal);
        // The selector tries the isDead constraint, then a flee to a point within 10 of the
        // pursuer followed by ClearPursuer, then a wander within 1 of wanderAnchor with a 2 to 3 s
        // pause.
        AI deerAI = Brain(deer, new SelectorNode().With(
            new ConstraintNode { Constraint = new Expression("isDead") },
            new SequencerNode().With(new ChooseFleeDestination { Pursuer = new Expression("pursuer"), Radius = new Expression("10"), Destination = new Expression("destination") },
                new MoveNode { MoveTarget = new Expression("destination") }, new Beldavik.AI.Action.SendMessage { Message = new Expression("\"ClearPursuer\"") }),
            new SequencerNode().With(new ChooseWanderDestination { Radius = new Expression("1"), Anchor = new Expression("wanderAnchor"), Destination = new Expression("destination") },
                new MoveNode { MoveTarget = new Expression("destination") }, new RandomTimer { MinTime = new Expression("2"), MaxTime = new Expression("3") })),
            new CreatureSharedStatusModule(), new CreatureSharedMovementModule(), new CreaturePassiveAnimationModule(), new AIPassiveCombatModule());
        // Raised from Brain's 3 to 4.
        deerAI.Motor.Speed = 4f;
        // The anchor is a separate object placed at the deer's start, so it stays put while the
        // deer moves; the tree reads it from working memory as wanderAnchor.
        var grazing = new GameObject("Grazing");
        grazing.transform.position = deer.transform.position;
        deerAI.WorkingMemory.SetItem("wanderAnchor", grazing.transform);
        deer.gameObject.AddComponent<AIControllerPassive>();
        // The body dissolves 2 s after death, over 1 s.
        Add<DisolveBodyOnCharacterDeath>(deer.gameObject, "m_delay", 2f, "m_effect", Add<DisolveBodyEffect>(deer.gameObject, "m_duration", 1f));

        // The crypt's door, locked: its key lies in the chest.
        var door = new GameObject("Crypt Door");
        door.transform.position = new Vector3(0f, 0f, 64f);
        Box(door, Vector3.up, new Vector3(4f, 2f, 3f), true);
        Animator hinge = door.AddComponent<Animator>();
        // Closed and Open loop; Opening plays on the Open trigger, raises OnDoorOpened at its end
        // and then moves on to Open.
        Host.AddState(hinge, "Closed", 1f, true);
        Host.AddState(hinge, "Opening", 1f);
        Host.AddAnimationEvent(hinge, "Opening", 1f, "OnDoorOpened");
        Host.AddState(hinge, "Open", 1f, true);
        Host.AddTransition(hinge, "Closed", "Opening", trigger: "Open");
        Host.AddTransition(hinge, "Opening", "Open", onExit: true);
        // Needs key id 3, the Crypt Key the chest holds.
        Add<DungeonDoor>(door, "m_keyID", 3, "m_requireKey", true, "m_animator", hinge);

        // The merchant's stall: the player stepping up to it (the sight trigger's relay) opens his shop.
        var merchant = new GameObject("Merchant");
        merchant.transform.position = new Vector3(-4f, 0f, 72f);
        // One page of 4 slots, buy value 1 and sell value 0.5; the start items are the helmet,
        // equipable 7, and 3 of item 1, whose itemType is left at its default.
        var shop = Add<ItemShop>(merchant, "m_pageCount", 1, "m_slotsPerPage", 4, "m_buyValue", 1f, "m_sellValue", 0.5f, "m_screenPrefab", ShopScreen(),
            "m_startItems", new[] { new ItemStack { itemType = ItemType.Equipable, id = 7, stackSize = 1 }, new ItemStack { id = 1, stackSize = 3 } });
        var stall = new GameObject("Stall");
        // The stall is at x 0, 4 from the merchant; its sight trigger's enter event opens the
        // shop.
        stall.transform.position = new Vector3(0f, 0f, 72f);
        Box(stall, Vector3.up, new Vector3(3f, 2f, 2f), true);
        Host.AddPersistentListener(stall.AddComponent<TrainingDummySight>().m_onSightEnter, shop, "Open");

        // The meadow's props: the fence along the road (Simple Fence Builder) and pooled carts dropped on the ground.
        var fence = new GameObject("Fence");
        fence.transform.position = new Vector3(-6f, 0f, 76f);
        fence.AddComponent<MeshRenderer>();
        // Six fences with a gate every four, and ten default turn entries.
        Add<SimpleFenceBuilder>(fence, "noOfFences", 6, "gatesEvery", 4, "FenceTurns", Enumerable.Range(0, 10).Select(i => new SimpleFenceBuilder._FenceTurns()).ToArray());
        // The assets component is read off the fence object right after the builder is added; the
        // pieces set on it are a 2 long fence, a 3 long gate with posts after it, and the post
        // prefab.
        var pieces = fence.GetComponent<SimpleFenceBuilderAssets>();
        pieces.goodFences = new[] { new SimpleFenceBuilderAssets.Fences { fenceObject = Host.Prefab("Fence piece", null), fenceLength = 2f } };
        pieces.miscellany = new[] { new SimpleFenceBuilderAssets.Fences { fenceObject = Host.Prefab("Gate", null), fenceLength = 3f, extraFencePosts = SimpleFenceBuilderAssets._posts.After } };
        pieces.FencePostObject = Host.Prefab("Post", null);
        FastSpawnObject cart = Host.Prefab("Cart", go => go.AddComponent<FastSpawnObject>()).GetComponent<FastSpawnObject>();
        FastSpawnObject wagon = Host.Prefab("Wagon", go => go.AddComponent<FastSpawnObject>()).GetComponent<FastSpawnObject>();
        // The cart as the small vehicle and the wagon as the big one, in a pool of 2.
        Add<SpawnOnTerrain>(new GameObject("Carts"), "poolSize", 2, "enemyVehicles", new SpawnOnTerrain.EnemyVehicles { smallEnemy = cart, bigEnemy = wagon });

        // The river, and the waystone beyond it: touching it unlocks fast travel to it.
        Box(new GameObject("River"), new Vector3(0f, -1.5f, 102f), new Vector3(60f, 3f, 24f), true).gameObject.AddComponent<WaterVolume>();
        var stone = new GameObject("Vale Waystone");
        stone.transform.position = new Vector3(0f, 0f, 128f);
        Box(stone, Vector3.up, new Vector3(8f, 2f, 4f), true);
        // Point 1, the vale's entry in Waystones.
        Add<FastTravelTrigger>(stone, "m_fastTravelPointID", 1);
        // Its crystal floats up and down, turns and swells (the LT tweens).
        var crystal = Child(stone, "Crystal", new Vector3(0f, 2f, 0f));
        var ease = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        // Bobs 0.5 up and back each second, endlessly: loopCount −1 with ping-pong.
        Add<LTMoveBy>(crystal, "amount", new Vector3(0f, 0.5f, 0f), "time", 1f, "easing", ease, "loopCount", -1, "pingPongLoop", true, "playOnStart", true);
        // A quarter turn over 4 s and, below, a swell by one over 4 s.
        Add<LTRotateBy>(crystal, "axis", Vector3.up, "amount", 90f, "time", 4f, "easing", ease, "playOnStart", true);
        Add<LTScaleBy>(crystal, "amount", Vector3.one, "time", 4f, "easing", ease, "playOnStart", true);
    }

    /// <summary>The fast travel points as the database asset lists them: the vale's waystone and the harbour's.</summary>
    public static FastTravelDatabaseAsset Waystones()
    {
        var asset = ScriptableObject.CreateInstance<FastTravelDatabaseAsset>();
        // Vale's point 1 starts locked, Harbour's point 2 unlocked; ids and spawn names match the
        // waystone's trigger and the spawners.
        asset.fastTravelPoints = new List<FastTravelPoint> {
            Set(new FastTravelPoint(), "m_id", 1, "m_sceneName", "Vale", "m_spawnLocation", "Vale Waystone"),
            Set(new FastTravelPoint(), "m_id", 2, "m_sceneName", "Harbour", "m_spawnLocation", "Harbour Waystone", "m_startUnlocked", true) };
        return asset;
    }

    static void TrainingDummy(Vector3 position)
    {
        var target = new GameObject("Training Dummy") { tag = "Enemy" };
        target.transform.position = position;
        // Turned 180°, the dummy at z 20 faces back toward the spawn at the origin.
        target.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        var stats = new CharacterStats();
        stats.Reset();
        // 80 health and no damage.
        Set(stats, "m_maxHealth", 80, "m_physicalDamage", new IntRange(0, 0), "m_magicalDamage", new IntRange(0, 0));
        var dummy = Add<Character>(target, "m_stats", stats, "m_faction", Faction.Neutral);
        // 120 XP.
        Add<DropXP>(target, "m_amount", 120);
        var hitbox = Child(target, "Hitbox", Vector3.zero);
        hitbox.layer = HITBOXES;
        Add<CharacterHitbox>(Box(hitbox, Vector3.up, new Vector3(1f, 2f, 1f), true).gameObject, "m_root", target);
        // Switches between the Wood and WoodHighlighted materials; resurrect delay 4 s.
        var training = Add<TrainingDummy>(target, "m_animator", target.AddComponent<Animator>(), "m_character", dummy, "m_renderer", target.AddComponent<MeshRenderer>(),
            "m_normalMaterial", Host.NewMaterial("Wood"), "m_combatMaterial", Host.NewMaterial("WoodHighlighted"), "m_resurectDelay", 4f);
        // An 8×4×8 sight box whose enter and exit events call OnPlayerInSight and
        // OnPlayerOutOfSight.
        var sight = Box(Child(target, "Sight", Vector3.zero), Vector3.zero, new Vector3(8f, 4f, 8f), true).gameObject.AddComponent<TrainingDummySight>();
        Host.AddPersistentListener(sight.m_onSightEnter, training, "OnPlayerInSight");
        Host.AddPersistentListener(sight.m_onSightExit, training, "OnPlayerOutOfSight");
    }

    static void Chest(Vector3 position)
    {
        var chest = new GameObject("Chest");
        chest.transform.position = position;
        Box(chest, Vector3.up, new Vector3(2f, 2f, 2f), true);
        // Holds the Crypt Key, item 3, and two health potions, item 0.
        Add<ItemContainer>(chest, "m_startItems", new[] { new ItemStack { id = 3, stackSize = 1 }, new ItemStack { id = 0, stackSize = 2 } });
        // The lid's animator: its open clip tells the chest it is open halfway through.
        var lid = Child(chest, "Lid", Vector3.up);
        var animator = lid.AddComponent<Animator>();
        Host.AddState(animator, "Closed");
        Host.AddState(animator, "Open", 1f);
        Host.AddAnimationEvent(animator, "Open", 0.5f, "OnChestOpened");
        Host.AddTransition(animator, null, "Open", trigger: "Open");
        // The chest screen's start state "Container" equals the container screen's id; 4 slots, no
        // tabs, and a popup for quantities.
        var screen = Host.Prefab("ChestScreen", root =>
        {
            var machine = root.AddComponent<MenuStateMachine>();
            var popup = Set(Wire(new GameObject("Quantity").AddComponent<UIQuantityPopup>(), root.transform), "m_id", "Quantity", "m_stateMachine", machine);
            var slot = Wire(new GameObject("Slot").AddComponent<UIItemContainerSlot>(), root.transform);
            var container = Set(Wire(new GameObject("Screen").AddComponent<UIItemContainerScreen>(), root.transform), "m_id", "Container", "m_quantityPopup", popup,
                "m_itemSlotTemplate", slot.gameObject, "m_numberOfSlots", 4, "m_tabs", new UIItemContainerTab[0]);
            Button(container.transform, "Take all", container, "TransferAll");
            Button(container.transform, "Close", container, "Close");
            Set(machine, "m_startState", "Container", "m_states", new MenuState[] { container, popup });
        });
        // The lid's animator raises OnChestOpened on the lid's own object, so the helper there
        // holds the chest it passes the event to.
        Add<ChestAnimEventHelper>(lid, "m_chest", Add<Chest>(chest, "m_animator", animator, "m_containerUIPrefab", screen));
    }

    static GameObject ShopScreen()
    {
        // The start state "Shop" equals the screen's id; one Buy tab and a transaction button.
        return Host.Prefab("ShopScreen", root =>
        {
            var machine = root.AddComponent<MenuStateMachine>();
            var dialog = Set(Wire(new GameObject("Dialog").AddComponent<UIDialogBox>(), root.transform), "m_id", "Dialog", "m_stateMachine", machine);
            var slot = Wire(new GameObject("Slot").AddComponent<UIItemShopSlot>(), root.transform);
            // The slot's event trigger: a touch on it selects its item.
            Host.AddPersistentListener(slot.gameObject.AddComponent<Button>().onClick, slot, "OnPointerDown");
            var screen = Set(new GameObject("Screen").AddComponent<UIItemShopScreen>(), "m_id", "Shop", "m_numberOfSlots", 4, "m_dialogBox", dialog,
                "m_itemSlotTemplate", slot.gameObject);
            Set(screen, "m_tabs", new[] { Set(Child(screen.gameObject, "Buy", Vector3.zero).AddComponent<UIItemShopTab>(), "m_mode", UIItemShopMode.Buy) },
                "m_transactionButton", Button(screen.transform, "Transaction", screen, "MakeTransaction"));
            Button(screen.transform, "Close", screen, "Close");
            Wire(screen, root.transform);
            Set(machine, "m_startState", "Shop", "m_states", new MenuState[] { screen, dialog });
        });
    }

    // ---------------------------------------------------------------------------------------------------- the enemies

    static Character Enemy(string name, Vector3 position, int health, float sight, Faction faction = Faction.Bandit)
    {
        var body = new GameObject(name) { tag = "Enemy" };
        body.transform.position = position;
        body.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        var stats = new CharacterStats();
        stats.Reset();
        // After Reset: 100 energy, 6–8 physical damage, stagger chance and block reduction 50;
        // health comes from the caller.
        Set(stats, "m_maxHealth", health, "m_maxEnergy", 100, "m_physicalDamage", new IntRange(6, 8), "m_magicalDamage", new IntRange(0, 0), "m_staggerChance", 50,
            "m_blockReduction", 50);
        var character = Add<Character>(body, "m_stats", stats, "m_faction", faction);
        var hitbox = Child(body, "Hitbox", Vector3.zero);
        // The hitbox layer, which Heavy Smash's mask covers.
        hitbox.layer = HITBOXES;
        Add<CharacterHitbox>(Box(hitbox, Vector3.up, new Vector3(1f, 2f, 1f), true).gameObject, "m_root", body);
        Child(body, "Entity", Vector3.zero).AddComponent<EntityRig>();
        Child(body, "hit_marker", new Vector3(0f, 1.4f, 0f));
        // Socket children at y 1, z 0.4: only hand_l is negated to x −0.3, so hand_r and spine
        // both sit at x 0.3.
        foreach (var socket in new[] { "hand_r", "hand_l", "spine" }) Child(body, socket, new Vector3(socket == "hand_l" ? -0.3f : 0.3f, 1f, 0.4f));
        body.AddComponent<Animator>();
        body.AddComponent<AICombatController>();
        // The rig sits on an "AI" child, with a visual sensor whose range is the sight argument.
        Child(body, "AI", Vector3.zero).AddComponent<AIRig>().AI.Senses.AddSensor(new VisualSensor { SensorName = "VisualSensor", Range = sight });
        return character;
    }

    static AI Brain(Character body, RAIN.Action.RAINAction tree, params CustomAIElement[] elements)
    {
        // Searched in children because the rig sits on the "AI" child. Each AI gets speed 3 and
        // close-enough 1.2, its custom elements are appended, and a tree is set only when one is
        // given.
        AI ai = body.GetComponentInChildren<AIRig>().AI;
        ai.Motor.Speed = 3f;
        ai.Motor.CloseEnoughDistance = 1.2f;
        ai.CustomElements.AddRange(elements);
        if (tree != null) ai.Mind.BehaviorTree = BTAsset.Create(body.name, () => tree);
        return ai;
    }

    /// <summary>
    /// Finds the three socket children by name in hand_r, hand_l, spine order; Transform.Find gives
    /// null for a missing name.
    /// </summary>
    static Transform[] Sockets(Character c) { return Array.ConvertAll(new[] { "hand_r", "hand_l", "spine" }, n => c.transform.Find(n)); }

    /// <summary>A fighter's animator as its controller asset holds it: drawing on EnterCombat, its attack (looping in the
    /// combat stance for a shooter) with the clip's events, hits and death.</summary>
    static Animator Fighter(Character c, string attack, float length, params (string, float, object)[] events)
    {
        Animator a = c.GetComponent<Animator>();
        Host.AddState(a, "Idle", 1f, true);
        Host.AddState(a, "Draw", 0.3f);
        // OnTakeWeaponFromMountSlot at 0.5 of the draw.
        Host.AddAnimationEvent(a, "Draw", 0.5f, "OnTakeWeaponFromMountSlot");
        Host.AddTransition(a, "Idle", "Draw", trigger: "EnterCombat");
        // Melee is decided by the attack name alone: only "Attack".
        bool melee = attack == "Attack";
        // The loop flag is !melee; a melee attack also toggles IsAttacking and syncs the "Thrust"
        // clip.
        Host.AddState(a, attack, length, !melee, null, melee ? new[] { Script<ToggleParameterOnState>("m_parameterName", "IsAttacking"),
            Script<SynchroniseAttackOnStateEnter>("m_attackClipID", "Thrust") } : new StateMachineBehaviour[0]);
        foreach (var (function, time, argument) in events) Host.AddAnimationEvent(a, attack, time, function, argument);
        // Melee: Idle to attack by trigger, back as it ends, and Draw back to Idle; a shooter's
        // Draw goes straight into its looping attack.
        if (melee)
        {
            Host.AddTransition(a, "Idle", attack, trigger: "Attack");
            Host.AddTransition(a, attack, "Idle", onExit: true);
            Host.AddTransition(a, "Draw", "Idle", onExit: true);
        }
        else Host.AddTransition(a, "Draw", attack, onExit: true);
        Host.AddState(a, "Hit", 0.4f, false, null, Script<ToggleParameterOnState>("m_parameterName", "IsHit"));
        // Hit comes from Idle for melee and from the attack for shooters, and returns to the same
        // state.
        Host.AddTransition(a, melee ? "Idle" : attack, "Hit", trigger: "Hit");
        Host.AddTransition(a, "Hit", melee ? "Idle" : attack, onExit: true);
        Host.AddState(a, "Death", 2f);
        Host.AddTransition(a, null, "Death", trigger: "Die");
        return a;
    }

    /// <summary>The horse as its prefab holds it: body, mount zone, the gaits' root motion (walk 1.5, trot 3, gallop
    /// 5 m/s), a jump whose clip raises OnJump, the swim that starts and stops in deep water, and the AI that walks to
    /// the player and says so.</summary>
    static GameObject HorsePrefab()
    {
        return Host.Prefab("Horse", go =>
        {
            var cc = go.AddComponent<CharacterController>();
            Host.Set(cc, "m_center", Vector3.up);
            // A solid 1×2×2 body, kept as m_staticCollider, and a larger 4×2×4 box.
            var body = Box(go, Vector3.up, new Vector3(1f, 2f, 2f), false);
            Box(go, Vector3.up, new Vector3(4f, 2f, 4f), true);
            var a = go.AddComponent<Animator>();
            string[] gaits = { "Idle", "Walk", "Trot", "Gallop" };
            // Root speeds by gait index: Idle 0, Walk 1.5, Trot 3, Gallop 5.
            float[] speeds = { 0f, 1.5f, 3f, 5f };
            for (int i = 0; i < gaits.Length; i++)
            {
                Host.AddState(a, gaits[i], 1f, true);
                Host.SetRootMotion(a, gaits[i], new Vector3(0f, 0f, speeds[i]));
            }
            // Twelve transitions, one per ordered pair of distinct gaits; each lambda keeps its
            // own foreach variable to. A condition holds when to equals the gait the bools select:
            // not moving forward gives Idle, else galloping gives Gallop, trotting gives Trot,
            // otherwise Walk. E.g. forward, not galloping, trotting gives Trot.
            foreach (string from in gaits)
                foreach (string to in gaits)
                    if (from != to) Host.AddTransition(a, from, to, condition: x => to == (!x.GetBool("Horse_ShouldMoveForward") ? "Idle"
                        : x.GetBool("Horse_IsGalloping") ? "Gallop" : x.GetBool("Horse_IsTrotting") ? "Trot" : "Walk"));
            Host.AddState(a, "Jump", 0.5f);
            // The jump lasts 0.5 s moving 3 forward, with OnJump at 0.1.
            Host.SetRootMotion(a, "Jump", new Vector3(0f, 0f, 3f));
            Host.AddAnimationEvent(a, "Jump", 0.1f, "OnJump");
            Host.AddTransition(a, null, "Jump", trigger: "Horse_Jump");
            Host.AddTransition(a, "Jump", "Idle", onExit: true);
            // Swim loops at 1.5 forward and sends OnStartSwimming on entry; Land, 0.1 s, sends
            // OnStopSwimming and then returns to Idle.
            Host.AddState(a, "Swim", 1f, true, null, Script<SendMessageOnState>("m_onEnterMessage", "OnStartSwimming"));
            Host.SetRootMotion(a, "Swim", new Vector3(0f, 0f, 1.5f));
            Host.AddTransition(a, null, "Swim", trigger: "Horse_EnterSwimming");
            Host.AddState(a, "Land", 0.1f, false, null, Script<SendMessageOnState>("m_onEnterMessage", "OnStopSwimming"));
            Host.AddTransition(a, null, "Land", trigger: "Horse_EnterExploration");
            Host.AddTransition(a, "Land", "Idle", onExit: true);

            var rig = go.AddComponent<AIRig>();
            // Moves to playerPosition, then sends OnReachedPlayerPosition.
            rig.AI.Mind.BehaviorTree = BTAsset.Create("follow", () => new SequencerNode().With(
                new MoveNode { MoveTarget = new Expression("playerPosition") },
                new Beldavik.AI.Action.SendMessage { Message = new Expression("\"OnReachedPlayerPosition\"") }));
            rig.AI.Motor.Speed = 4f;
            // Close enough at 3, the same as m_followDistance.
            rig.AI.Motor.CloseEnoughDistance = 3f;
            Add<HorseLandMotor>(go, "m_characterController", cc, "m_gravity", 20f, "m_jumpHeight", 1f, "m_terminalVelocity", 50f);
            Add<HorseSwimmingMotor>(go, "m_characterController", cc, "m_adjustmentForce", 2f);
            go.AddComponent<HorseSwimmingStarter>();
            // Swimming starts at depth 1.5 and stops at 1; by the terrain formula, the ground lies
            // deeper than 1.5 where |z − 102| < 7.5, from z 94.5 to 109.5.
            Add<HorseController>(go, "m_characterController", cc, "m_aiRig", rig, "m_staticCollider", body,
                "m_dissolveEffect", Add<DisolveBodyEffect>(go, "m_duration", 1f), "m_startSwimDepth", 1.5f, "m_stopSwimDepth", 1f,
                "m_goAwayDelay", 30f, "m_goAwayDistance", 50f, "m_followDistance", 3f, "m_raiderLink", Child(go, "Saddle", Vector3.up).transform,
                "m_mountSpots", new[] { Child(go, "Left", Vector3.left).transform, Child(go, "Right", Vector3.right).transform },
                "m_mountTriggers", new GameObject[0], "m_spawnCollisionMask", (LayerMask)1);
            go.AddComponent<HorseInteractionStarter>();
        });
    }
}
