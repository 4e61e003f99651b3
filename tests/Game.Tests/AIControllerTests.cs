/*
 * Each test builds a small scene in code and then runs it through Host, checking health, working
 * memory, animator parameters, sockets and positions. The static helpers set up the pieces.
 * Factions and Items register shared resources first, and the items are woken through their own
 * Host.Load. Body, Npc and MeleeAnimator then assemble characters inside a Host.Load callback,
 * setting private fields by name through Host.Set and Add. After loading, a test moves time
 * forward with Host.Step, Run and RunUntil, or fires animation events and calls controller methods
 * directly, and then asserts what the game code has written back. The constructor and Dispose
 * bracket every test with a Host flag and a fixed random seed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Beldavik.AI.Action;
using Beldavik.AI.Decision;
using Beldavik.Tests;
using Beldavik.UI;
using DarkTonic.MasterAudio;
using RAIN.Action;
using RAIN.BehaviorTrees;
using RAIN.Core;
using RAIN.Entities;
using RAIN.Navigation.NavMesh;
using RAIN.Perception.Sensors;
using RAIN.Representation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using AI = RAIN.Core.AI;

/// <summary>Jobs 37-45: the AI's controllers, modules, squads, flanking, spawning, test scripts and sounds.</summary>
public class AIControllerTests : SceneTest
{
    /// <summary>
    /// Host.ThrowExceptions is turned on for each test. Seeding UnityEngine.Random with 9 makes
    /// every random draw in the game code repeat from run to run, so the random rolls behind
    /// targets and destinations come out the same each time.
    /// </summary>
    public AIControllerTests() { Host.ThrowExceptions = true; UnityEngine.Random.seed = 9; }

    /// <summary>
    /// The flag set in the constructor is cleared before the base class disposes, so it does not
    /// carry over past this test.
    /// </summary>
    public override void Dispose() { Host.ThrowExceptions = false; base.Dispose(); }

    /// <summary>
    /// The trees receive both working-memory names such as opponent and literals such as 1.5, true
    /// or a quoted string through this wrapper.
    /// </summary>
    static Expression E(string text) { return new Expression(text); }

    /// <summary>
    /// SetParent is called with worldPositionStays false, so the local position set afterwards is
    /// measured from the parent's origin.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 local)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = local;
        return go;
    }

    /// <summary>The faction table: bandits and the dragon fight the player and the guards.</summary>
    static void Factions()
    {
        // The settings are built by reflection because Mask is a private nested type. The
        // conflict, alliance and neutrality tables are each 13 by 13, and every row gets its own
        // all-false bool array.
        var settings = ScriptableObject.CreateInstance<FactionSettings>();
        Type maskType = typeof(FactionSettings).GetNestedType("Mask", BindingFlags.NonPublic);
        // This first array is replaced inside the loop: once the loop ends, masks holds the
        // conflict table, which is the only table that receives any true entries.
        Array masks = Array.CreateInstance(maskType, 13);
        foreach (string table in new[] { "m_conflictMasks", "m_allianceMasks", "m_neutralityMasks" })
        {
            Array t = Array.CreateInstance(maskType, 13);
            // Every row gets a fresh bool[13], so setting one cell never changes another row.
            for (int i = 0; i < 13; i++) { object m = Activator.CreateInstance(maskType); Host.Set(m, "data", new bool[13]); t.SetValue(m, i); }
            Host.Set(settings, table, t);
            if (table == "m_conflictMasks") masks = t;
        }
        // Two foes times two friends gives four pairs. Each pair is written in both directions
        // below, so eight cells end up true and the table stays symmetric.
        foreach (Faction foe in new[] { Faction.Bandit, Faction.Predator_Dragon })
            foreach (Faction friend in new[] { Faction.Player, Faction.Guard })
            {
                Host.Get<bool[]>(masks.GetValue(FactionUtils.GetFactionIndex(foe)), "data")[FactionUtils.GetFactionIndex(friend)] = true;
                // The mirrored write makes the player and the guards treat bandits and the dragon
                // as enemies too, not only the other way round.
                Host.Get<bool[]>(masks.GetValue(FactionUtils.GetFactionIndex(friend)), "data")[FactionUtils.GetFactionIndex(foe)] = true;
            }
        // The table is registered under the path held by RPGUtils.FACTION_SETTINGS_PATH.
        Host.RegisterResource(RPGUtils.FACTION_SETTINGS_PATH, settings);
    }

    /// <summary>
    /// Defaults are applied first and the caller's name/value pairs second, so a caller can
    /// override a default. For example, Stats("m_blockReduction", 50) keeps 100 health and 10 to 10
    /// physical damage and adds the block reduction. Every attacker therefore deals 10 unless it
    /// changes that.
    /// </summary>
    static CharacterStats Stats(params object[] fields)
    {
        var stats = new CharacterStats();
        // Reset runs before any field is set, so the values written afterwards are not overwritten
        // by it.
        stats.Reset();
        foreach (object[] list in new[] { new object[] { "m_maxHealth", 100, "m_maxEnergy", 100, "m_physicalDamage", new IntRange(10, 10), "m_magicalDamage", new IntRange(0, 0) }, fields })
            for (int i = 0; i < list.Length; i += 2) Host.Set(stats, (string)list[i], list[i + 1]);
        return stats;
    }

    /// <summary>
    /// The socket names hand_r, hand_l and spine match the children that Npc creates and that
    /// Sockets looks up. The primary hand socket adds 0.6 along z.
    /// </summary>
    static EquipableItem Item(int id, EquipableType type, string model, string projectile = null, bool passive = false)
    {
        return new EquipableItem
        {
            id = id, name = model, type = type, weaponModelPath = model, projectilePrefabPath = projectile, isPassive = passive,
            primaryHandSocket = new WeaponSocket { name = "hand_r", positionOffset = new Vector3(0f, 0f, 0.6f) },
            primaryHolsterSocket = new WeaponSocket { name = "spine" },
            secondaryHandSocket = new WeaponSocket { name = "hand_l" },
        };
    }

    /// <summary>The item database, woken before the characters that load their weapons from it.</summary>
    static void Items(params EquipableItem[] items)
    {
        var asset = ScriptableObject.CreateInstance<ItemDatabaseAsset>();
        asset.usableItems = new List<UsableItem>();
        asset.equipableItems = new List<EquipableItem>(items);
        // The ItemDatabase is added inside its own Host.Load, so it is awake before any later Load
        // that creates characters.
        Host.Load(() => Add<ItemDatabase>(new GameObject("Items"), "m_databaseAsset", asset));
    }

    /// <summary>
    /// Each box is a trigger collider, so overlaps are reported without any physical push.
    /// </summary>
    static GameObject Box(GameObject parent, string name, Vector3 local, Vector3 size)
    {
        var go = Child(parent, name, local);
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    /// <summary>A character with a hitbox, an entity the others perceive and an animator.</summary>
    static Character Body(string name, Faction faction, Vector3 position, params object[] stats)
    {
        // Damage landing on the hitbox is routed back through m_root to this body. The hitbox is 1
        // by 2 by 1 and sits 1 m up, so it covers the body from the ground to 2 m.
        var body = new GameObject(name);
        body.transform.position = position;
        var character = Add<Character>(body, "m_stats", Stats(stats), "m_faction", faction);
        Add<CharacterHitbox>(Box(body, "Hitbox", Vector3.up, new Vector3(1f, 2f, 1f)), "m_root", body);
        Child(body, "Entity", Vector3.zero).AddComponent<EntityRig>();
        body.AddComponent<Animator>();
        return character;
    }

    /// <summary>An AI's body: its combat controller, its weapon sockets, and its rig (seeing 10 m) with the modules
    /// and the tree.</summary>
    static AI Npc(Character body, RAINAction tree, params CustomAIElement[] elements)
    {
        // Sockets are placed 1 m up and 0.4 m forward, with hand_l at x -0.3 and the others at
        // +0.3.
        body.gameObject.AddComponent<AICombatController>();
        foreach (var socket in new[] { "hand_r", "hand_l", "spine" }) Child(body.gameObject, socket, new Vector3(socket == "hand_l" ? -0.3f : 0.3f, 1f, 0.4f));
        var rig = Child(body.gameObject, "AI", Vector3.zero).AddComponent<AIRig>();
        // Speed 3 and CloseEnoughDistance 1.2 apply to every NPC unless a test changes them, as
        // the companion test does.
        rig.AI.Motor.Speed = 3f;
        rig.AI.Motor.CloseEnoughDistance = 1.2f;
        // Only characters within 10 m are seen, so every test places its opponents closer than
        // that.
        rig.AI.Senses.AddSensor(new VisualSensor { SensorName = "VisualSensor", Range = 10f });
        rig.AI.CustomElements.AddRange(elements);
        // With a null tree the mind gets no behavior tree, and the character acts only through its
        // modules and through the test's direct calls, as the knight, archer and wolves do.
        if (tree != null) rig.AI.Mind.BehaviorTree = BTAsset.Create(body.name, () => tree);
        return rig.AI;
    }

    /// <summary>
    /// The order hand_r, hand_l, spine is the order passed as m_weaponSockets. Transform.Find
    /// returns null for a missing child, so this is only called after Npc has created the sockets.
    /// </summary>
    static Transform[] Sockets(Character c) { return Array.ConvertAll(new[] { "hand_r", "hand_l", "spine" }, n => c.transform.Find(n)); }

    static StateMachineBehaviour Toggle(string flag)
    {
        var toggle = ScriptableObject.CreateInstance<ToggleParameterOnState>();
        Host.Set(toggle, "m_parameterName", flag);
        return toggle;
    }

    /// <summary>
    /// Each lookup maps one clip ID to one integer. The knight maps Slash to 1 for blocking and to
    /// 2 for being hit, and the melee test reads these back as BlockID and HitID.
    /// </summary>
    static AnimationSyncLookup Lookup(string clip, int id)
    {
        var lookup = ScriptableObject.CreateInstance<AnimationSyncLookup>();
        Host.Set(lookup, "m_entries", new[] { new AnimationSyncLookup.Entry { clipID = clip, id = id } });
        return lookup;
    }

    /// <summary>The melee animator as the controller asset holds it: drawing on EnterCombat, the attack (its flag, its
    /// clip synchronised, the sword's collision window), the block window, hits and death.</summary>
    static Animator MeleeAnimator(Character c)
    {
        Animator a = c.GetComponent<Animator>();
        var sync = ScriptableObject.CreateInstance<SynchroniseAttackOnStateEnter>();
        Host.Set(sync, "m_attackClipID", "Slash");
        // Idle is the default state. The other durations set how long each state lasts before its
        // exit transition returns to Idle.
        Host.AddState(a, "Idle", 1f, true);
        Host.AddState(a, "Draw", 0.2f);
        // The Attack state toggles IsAttacking and carries the synchronise behaviour that tags the
        // swing as Slash, which the knight's lookups then resolve.
        Host.AddState(a, "Attack", 0.6f, false, null, Toggle("IsAttacking"), sync);
        Host.AddState(a, "Block", 0.6f, false, null, Toggle("IsBlocking"));
        Host.AddState(a, "Hit", 0.3f, false, null, Toggle("IsHit"));
        Host.AddState(a, "Death", 1f);
        Host.AddAnimationEvent(a, "Draw", 0.5f, "OnTakeWeaponFromMountSlot");
        Host.AddAnimationEvent(a, "Attack", 0.4f, "OnEnableSwordCollision", 1);
        Host.AddAnimationEvent(a, "Attack", 0.7f, "OnDisableSwordCollision", 1);
        Host.AddAnimationEvent(a, "Block", 0.05f, "OnBlockingStart");
        Host.AddAnimationEvent(a, "Block", 0.95f, "OnBlockingEnd");
        Host.AddTransition(a, "Idle", "Draw", trigger: "EnterCombat");
        Host.AddTransition(a, "Idle", "Attack", trigger: "Attack");
        // Block, Hit and Death are given no source state, unlike Draw and Attack, which are only
        // reached from Idle.
        Host.AddTransition(a, null, "Block", trigger: "Block");
        Host.AddTransition(a, null, "Hit", trigger: "Hit");
        Host.AddTransition(a, null, "Death", trigger: "Die");
        // Death is left out of this loop, so once entered it never returns to Idle. The melee test
        // relies on this when it checks the Death state.
        foreach (string s in new[] { "Draw", "Attack", "Block", "Hit" }) Host.AddTransition(a, s, "Idle", onExit: true);
        return a;
    }

    static PlayerCharacter Player(Vector3 position)
    {
        var go = new GameObject("Player");
        // The player is tagged Player and gets its own entity rig, so the NPCs' sensors can
        // perceive it.
        go.tag = "Player";
        go.transform.position = position;
        var player = Add<PlayerCharacter>(go, "m_stats", Stats(), "m_faction", Faction.Player);
        go.AddComponent<PlayerController>();
        go.AddComponent<PlayerCombatController>();
        go.AddComponent<CharacterController>();
        Child(go, "Entity", Vector3.zero).AddComponent<EntityRig>();
        // hit_marker sits 1.5 m above the player's feet, and the ranged test expects the archer to
        // aim at it.
        Child(go, "hit_marker", new Vector3(0f, 1.5f, 0f));
        return player;
    }

    [Fact]
    public void MeleeEnemyFindsItsOpponentAttacksWithItsSwordIsBlockedReactsAndDies()
    {
        Factions();
        Items(Item(1, EquipableType.Sword, "Weapons/Sword"));
        // The sword is a thin 0.2 by 0.2 by 1.2 trigger box with a SwordStatus, loaded by the
        // bandit through item 1's model path.
        Host.RegisterResource("Weapons/Sword", Host.Prefab("Sword", go =>
        {
            go.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 1.2f);
            go.GetComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<SwordStatus>();
        }));
        Character bandit = null, knight = null;
        AI knightAI = null;
        Host.Load(() =>
        {
            // Stagger chance 100 is set on the bandit. The tree runs in order: do nothing while
            // isDead, strike when within the hit range of 1.5, and otherwise walk to the opponent.
            bandit = Body("Bandit", Faction.Bandit, new Vector3(0f, 0f, 5f), "m_staggerChance", 100);
            Npc(bandit, new SelectorNode().With(
                new ConstraintNode { Constraint = E("isDead") },
                new SequencerNode().With(new HitRangeCheck { DistanceToTarget = E("distanceToOpponent"), HitRange = E("1.5"), ReturnImmediately = E("true") },
                    new SwordAttack { FaceTarget = E("opponent"), TransitionLength = E("0.1") }),
                new MoveNode { MoveTarget = E("opponent") }), new AISharedStatusModule(), new AIMeleeCombatModule());
            MeleeAnimator(bandit);
            Add<AIControllerMelee>(bandit.gameObject, "m_swordItemID", 1, "m_weaponSockets", Sockets(bandit));
            // The knight has no tree and halves blocked damage through m_blockReduction 50. Its
            // lookups supply the block and hit IDs.
            knight = Body("Knight", Faction.Guard, Vector3.zero, "m_blockReduction", 50);
            knightAI = Npc(knight, null, new AISharedStatusModule(), new AIMeleeCombatModule());
            MeleeAnimator(knight);
            Add<AIControllerMelee>(knight.gameObject, "m_attackToBlockLookup", Lookup("Slash", 1), "m_attackToHitLookup", Lookup("Slash", 2), "m_weaponSockets", Sockets(knight));
        });
        var sword = bandit.GetComponentInChildren<SwordStatus>();
        // Before combat, the sword hangs at the holster socket spine.
        Assert.Equal("spine", sword.transform.parent.name);

        // The bandit sees the knight, draws, closes in and swings as the knight blocks: half the blow lands.
        Assert.True(Host.RunUntil(() => knight.Health < 100, 5f));
        // The bandit's default 10 physical damage is halved by the knight's block, 10 × 50% = 5,
        // so health goes from 100 to 95.
        Assert.Equal(95, knight.Health);
        Assert.Same(knight, bandit.GetComponent<AICombatController>().CurrentTarget);
        Assert.Same(bandit, knight.GetComponent<AICombatController>().CurrentTarget);
        // The Draw event OnTakeWeaponFromMountSlot moves the sword from spine to hand_r.
        Assert.Equal("hand_r", sword.transform.parent.name);
        Animator knightAnimator = knight.GetComponent<Animator>();
        Assert.Equal(1, knightAnimator.GetInteger("BlockID"));
        Assert.Equal(2, knightAnimator.GetInteger("HitID"));
        // Running another 0.3 s passes the OnDisableSwordCollision event in Attack, so the sword's
        // collider is off again.
        Host.Run(0.3f);
        Assert.False(sword.GetComponent<Collider>().enabled);

        var controller = knight.GetComponent<AIControllerMelee>();
        Assert.True(controller.OnStunBegin(bandit) && knightAnimator.GetBool("IsStunned"));
        // A slow-down of 30 cuts animator speed from 1 to 0.7, which the next assertion checks to
        // three places.
        Assert.True(controller.OnSlowDownBegin(bandit, 30));
        Assert.Equal(0.7f, knightAnimator.speed, 3);
        // Ending the slow-down restores speed 1.
        controller.OnSlowDownEnd();
        Assert.Equal(1f, knightAnimator.speed);
        Assert.True(controller.OnKnockDownBegin(bandit, Vector3.zero) && knightAnimator.GetBool("KnockDown"));

        // Death: the knight leaves the fight on both sides and stays knocked down.
        knight.TakeDamage(bandit, 500);
        // A single step after the 500 damage, far above 100 health, is enough for the Death
        // trigger to take effect.
        Host.Step();
        Assert.Equal("Death", Host.CurrentState(knightAnimator));
        Assert.True(knightAI.WorkingMemory.GetItem<bool>("isDead"));
        // The dead knight is removed from the bandit's enemy list.
        Assert.Equal(0, bandit.GetComponent<AICombatController>().EnemyCount);
        // After death, ending the knockdown leaves KnockDown set, so the body stays down.
        controller.OnKnockDownEnd();
        Assert.True(knightAnimator.GetBool("KnockDown"));
    }

    [Fact]
    public void RangedAndMagicEnemiesAimDrawFireHideAndCancelTheirProjectiles()
    {
        Factions();
        // The arrow moves along +z at 10 per second, with a pooled-projectile component and a
        // trigger box.
        var arrow = Host.Prefab("Arrow", go =>
        {
            go.AddComponent<PooledProjectile>();
            go.AddComponent<BoxCollider>().isTrigger = true;
            Add<ArrowController>(go, "m_direction", Vector3.forward, "m_speed", 10f);
        });
        // Items 3 and 4 name Weapons/Arrows as their projectile path, and this prefab's
        // CombatProjectile spawns the arrow template.
        Host.RegisterResource("Weapons/Arrows", Host.Prefab("Arrows", go => Add<CombatProjectile>(go, "m_projectileTemplate", arrow)));
        Host.RegisterResource("Weapons/Bow", Host.Prefab("Bow", go => Add<BowIK>(go, "m_string", Child(go, "String", Vector3.zero).transform)));
        Host.RegisterResource("Weapons/Staff", Host.Prefab("Staff", go => { }));
        Host.RegisterResource("Weapons/Quiver", Host.Prefab("Quiver", go => { }));
        // The staff is marked passive. Both the quiver and the staff share the arrow projectile.
        Items(Item(2, EquipableType.Bow, "Weapons/Bow"), Item(3, EquipableType.Quiver, "Weapons/Quiver", "Weapons/Arrows"),
            Item(4, EquipableType.Staff, "Weapons/Staff", "Weapons/Arrows", passive: true));
        PlayerCharacter player = null;
        Character archer = null, mage = null;
        Animator animator = null;
        // The same curve, with value 0 at keys 0 and 20, is given as m_accuracy to both the archer
        // and the mage.
        var exact = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(20f, 0f));
        Host.Load(() =>
        {
            player = Player(Vector3.zero);
            // The archer stands 6 m from the player and the mage 6 m along x. Both are inside the
            // 10 m sight range.
            archer = Body("Archer", Faction.Bandit, new Vector3(0f, 0f, 6f));
            Npc(archer, null, new AIEnemyRangedCombatModule());
            animator = archer.GetComponent<Animator>();
            Host.AddState(animator, "Idle", 1f, true);
            // The Dodge state carries ToggleAIProjectileOnState, and its 0.2 s length is what the
            // 0.3 s run later waits out.
            Host.AddState(animator, "Dodge", 0.2f, false, null, ScriptableObject.CreateInstance<ToggleAIProjectileOnState>());
            Host.AddTransition(animator, "Dodge", "Idle", onExit: true);
            Add<AIControllerRanged>(archer.gameObject, "m_weaponItemID", 2, "m_quiverItemID", 3, "m_accuracy", exact, "m_weaponSockets", Sockets(archer));
            archer.gameObject.AddComponent<AIAimController>();
            mage = Body("Mage", Faction.Bandit, new Vector3(6f, 0f, 0f));
            Npc(mage, null, new AIMagicCombatModule());
            Add<AIControllerMagic>(mage.gameObject, "m_weaponItemID", 4, "m_accuracy", exact, "m_weaponSockets", Sockets(mage));
        });
        // Two steps are taken before the aim target is compared with the player's hit_marker.
        Host.Step();
        Host.Step();
        Transform marker = player.transform.Find("hit_marker"), hand = archer.transform.Find("hand_l");
        Near(marker.position, archer.GetComponent<AIAimController>().AimTarget.position);

        var ranged = archer.GetComponent<AIControllerRanged>();
        // OnInstantiateProjectile is fired before the string is drawn, so there is an arrow in the
        // left hand for HasArrowInHand to report.
        Host.AnimationEvent(archer.gameObject, "OnInstantiateProjectile");
        Host.AnimationEvent(archer.gameObject, "OnDrawBowStringBegin");
        Host.Step();
        Assert.True(ranged.IsProjectileVisible && animator.GetBool("HasArrowInHand"));
        // The held arrow is the first child of hand_l. The bow string is the BowIK's String child,
        // and while drawn it is expected to sit at the hand.
        Transform held = hand.GetChild(0), bowString = archer.GetComponentInChildren<BowIK>().transform.Find("String");
        Near(hand.position, bowString.position);
        // Entering Dodge hides the held arrow. After 0.3 s the 0.2 s state has exited and the
        // arrow shows again.
        Host.Play(animator, "Dodge");
        Host.Step();
        Assert.False(held.gameObject.activeSelf);
        Host.Run(0.3f);
        Assert.True(held.gameObject.activeSelf);

        Host.AnimationEvent(archer.gameObject, "OnDrawBowStringEnd");
        Host.AnimationEvent(archer.gameObject, "OnFireProjectile");
        // The arrow starts about 6 m from the player at m_speed 10, so the 2 s limit covers its
        // flight to within 0.5 m of the marker.
        Assert.True(Host.RunUntil(() => Vector3.Distance(held.position, marker.position) < 0.5f, 2f));
        Assert.False(ranged.IsProjectileVisible);
        // Once the string is released it returns to its local origin on the bow.
        Near(Vector3.zero, bowString.localPosition);

        Host.AnimationEvent(archer.gameObject, "OnInstantiateProjectile");
        // Cancelling right after instantiating leaves no projectile visible.
        Host.AnimationEvent(archer.gameObject, "OnCancelProjectile");
        Assert.False(ranged.IsProjectileVisible);

        var magic = mage.GetComponent<AIControllerMagic>();
        // The mage has no string to draw: instantiating shows the bolt in hand_l at once, and
        // firing sends it to the same marker.
        Host.AnimationEvent(mage.gameObject, "OnInstantiateProjectile");
        Assert.True(magic.IsProjectileVisible);
        Transform bolt = mage.transform.Find("hand_l").GetChild(0);
        Host.AnimationEvent(mage.gameObject, "OnFireProjectile");
        Assert.True(Host.RunUntil(() => Vector3.Distance(bolt.position, marker.position) < 0.5f, 2f));
    }

    [Fact]
    public void PassiveCreatureWandersFleesFromWhoeverHurtsItAndDies()
    {
        Factions();
        Character deer = null, hunter = null;
        AI ai = null;
        SwordStatus knife = null;
        Host.Load(() =>
        {
            // A 60 by 60 nav mesh gives the deer room to wander within 3 m and flee within 8 m.
            Add<NavMeshRig>(new GameObject("NavMesh"), "m_size", new Vector3(60f, 0f, 60f));
            deer = Body("Deer", Faction.Prey_SavanaAnimal, Vector3.zero);
            // The selector first holds still while isDead. It then flees: choose a point away from
            // the pursuer, move there, and send ClearPursuer. Otherwise it wanders within 3 m of
            // wanderAnchor.
            ai = Npc(deer, new SelectorNode().With(
                new ConstraintNode { Constraint = E("isDead") },
                new SequencerNode().With(new ChooseFleeDestination { Pursuer = E("pursuer"), Radius = E("8"), Destination = E("destination") },
                    new MoveNode { MoveTarget = E("destination") }, new Beldavik.AI.Action.SendMessage { Message = E("\"ClearPursuer\"") }),
                new SequencerNode().With(new ChooseWanderDestination { Radius = E("3"), Anchor = E("wanderAnchor"), Destination = E("destination") },
                    new MoveNode { MoveTarget = E("destination") })),
                new CreatureSharedStatusModule(), new CreatureSharedMovementModule(), new CreaturePassiveAnimationModule(), new AIPassiveCombatModule());
            // The anchor is a child of a new Meadow object at the origin, where the deer also
            // starts.
            ai.WorkingMemory.SetItem("wanderAnchor", Child(new GameObject("Meadow"), "Anchor", Vector3.zero).transform);
            deer.gameObject.AddComponent<AIControllerPassive>();
            // The hunter stands 3 m behind the deer and has no AI. Its knife is a 0.2 m trigger
            // box used as a weapon.
            hunter = Body("Hunter", Faction.Bandit, new Vector3(0f, 0f, -3f));
            knife = Box(hunter.gameObject, "Knife", Vector3.up, new Vector3(0.2f, 0.2f, 0.2f)).AddComponent<SwordStatus>();
        });
        // After 0.5 s the deer has already left the origin by wandering, and it is not fleeing.
        Host.Run(0.5f);
        Assert.NotEqual(Vector3.zero, deer.transform.position);
        Assert.False(ai.WorkingMemory.GetItem<bool>("shouldFlee"));

        knife.SetAttacker(hunter);
        // The knife is armed with its attacker and moved to 1 m above the deer's feet, inside the
        // 1 by 2 by 1 hitbox.
        knife.OnEnableCollision();
        knife.transform.position = deer.transform.position + Vector3.up;
        Host.Step();
        // The hunter's default 10 physical damage takes the deer from 100 to 90, and the hit marks
        // the hunter as the pursuer.
        Assert.Equal(90, deer.Health);
        Assert.True(ai.WorkingMemory.GetItem<bool>("shouldFlee"));
        Assert.Same(hunter.gameObject, ai.WorkingMemory.GetItem<GameObject>("pursuer"));
        float before = Vector3.Distance(deer.transform.position, hunter.transform.position);
        // Fleeing ends once the ClearPursuer message runs, and by then the deer must be more than
        // 3 m further from the hunter than it was when hit.
        Assert.True(Host.RunUntil(() => !ai.WorkingMemory.GetItem<bool>("shouldFlee"), 5f));
        Assert.True(Vector3.Distance(deer.transform.position, hunter.transform.position) > before + 3f);

        deer.TakeDamage(hunter, 500);
        // Three seconds pass after the killing blow, and the next second must not move the body.
        Host.Run(3f);
        Vector3 dead = deer.transform.position;
        Host.Run(1f);
        Assert.True(ai.WorkingMemory.GetItem<bool>("isDead"));
        Near(dead, deer.transform.position);
    }

    [Fact]
    public void DragonChangesItsTargetAmongItsEnemiesAndAttacksIt()
    {
        Factions();
        Character dragon = null, guard = null;
        PlayerCharacter player = null;
        AI ai = null;
        Host.Load(() =>
        {
            // The player at (-3, 0, 6) and the guard at (3, 0, 6) are each about 6.7 m from the
            // dragon (the square root of 45), so it sees both.
            player = Player(new Vector3(-3f, 0f, 6f));
            guard = Body("Guard", Faction.Guard, new Vector3(3f, 0f, 6f));
            dragon = Body("Dragon", Faction.Predator_Dragon, Vector3.zero);
            // Each pass of the tree first lets DragonChangeTarget pick an opponent, then runs a
            // fireball attack with animation ID 3.
            ai = Npc(dragon, new SequencerNode().With(new DragonChangeTarget(), new DragonFireballAttack { AnimationID = E("3"), TransitionLength = E("0.1") }),
                new DragonCombatModule(), new DragonAnimationModule());
            Animator a = dragon.GetComponent<Animator>();
            Host.AddState(a, "Idle", 1f, true);
            Host.AddState(a, "Attack", 0.3f, false, null, Toggle("IsAttacking"));
            Host.AddTransition(a, "Idle", "Attack", trigger: "Attack");
            Host.AddTransition(a, "Attack", "Idle", onExit: true);
        });
        var targets = new HashSet<GameObject>();
        int attacks = 0;
        string previous = null;
        // 120 steps of 0.1 s make 12 s. Each entry into Attack is counted once by comparing
        // against the previous step's state.
        for (int i = 0; i < 120; i++)
        {
            Host.Step(0.1f);
            targets.Add(ai.WorkingMemory.GetItem<GameObject>("opponent"));
            string state = Host.CurrentState(dragon.GetComponent<Animator>());
            if (state == "Attack" && previous != "Attack") attacks++;
            previous = state;
        }
        Assert.Equal(2, dragon.GetComponent<AICombatController>().EnemyCount);
        Assert.Contains(player.gameObject, targets);
        Assert.Contains(guard.gameObject, targets);
        Assert.True(attacks > 3);
        // The fireball node's AnimationID of 3 is what the animator's AttackID ends up holding.
        Assert.Equal(3, dragon.GetComponent<Animator>().GetInteger("AttackID"));
    }

    [Fact]
    public void DragonBitesSwipesBreathesAndThrowsFireballsAtItsOpponentAndItsHitsAndDeathReachItsAnimations()
    {
        Factions();
        // The fireball template is shared with the combat tests, so its movement comes from there.
        var fireball = CombatTests.Fireball();
        string[] clips = { "Bite", "Tail", "FireBreath", "Fireball" };
        Character dragon = null, guard = null;
        AI ai = null;
        SwordStatus sword = null;
        Host.Load(() =>
        {
            // The guard stands 3 m away, 50 degrees to the dragon's right: in reach of its jaws and its tail.
            guard = Body("Guard", Faction.Guard, new Vector3(2.298f, 0f, 1.928f), "m_staggerChance", 100);
            // The guard's 0.2 m sword is used only after the attacks, to strike the dragon.
            sword = Box(guard.gameObject, "Sword", Vector3.up, new Vector3(0.2f, 0.2f, 0.2f)).AddComponent<SwordStatus>();
            dragon = Body("Dragon", Faction.Predator_Dragon, Vector3.zero);
            // One Expression object supplies the 0.1 transition length to all four attack nodes.
            Expression wait = E("0.1");
            ai = Npc(dragon, new SequencerNode().With(
                new DragonBiteAttack { AnimationID = E("1"), MinHitRange = E("1"), MaxHitRange = E("5"), TransitionLength = wait },
                new DragonTailAttack { RightSideAnimationID = E("2"), LeftSideAnimationID = E("0"), MinHitRange = E("1"), MaxHitRange = E("5"), TransitionLength = wait },
                new DragonFireBreathAttack { AnimationID = E("3"), TransitionLength = wait }, new DragonFireballAttack { AnimationID = E("4"), TransitionLength = wait }),
                new DragonCombatModule(), new DragonAnimationModule());
            var attacks = new List<UnarmedAttackStatus>();
            foreach (string id in new[] { "Bite", "Tail" })
                attacks.Add(Add<UnarmedAttackTrigger>(Box(dragon.gameObject, id, guard.transform.position + Vector3.up, Vector3.one), "m_id", id));
            var flames = Box(dragon.gameObject, "Flames", guard.transform.position + Vector3.up, Vector3.one).AddComponent<DragonFireBreathAttackTrigger>();
            // The breath owns its own trigger list, which holds only the flames. The controller
            // below lists bite, tail and breath.
            attacks.Add(Add<DragonFireBreath>(Child(dragon.gameObject, "Breath", Vector3.zero), "m_id", "FireBreath",
                "m_fireEffect", flames.gameObject.AddComponent<ParticleSystem>(), "m_unarmedAttackTriggers", new List<UnarmedAttackStatus> { flames }));
            Add<UnarmedAttackController>(dragon.gameObject, "m_unarmedAttackTriggers", attacks);
            // The mouth 1.5 m forward and 1 m up is where the fireball is spawned, with a
            // projectile template and not a trigger.
            Add<CombatProjectile>(Child(dragon.gameObject, "Mouth", new Vector3(0f, 1f, 1.5f)), "m_projectileTemplate", fireball);
            // Breath and fireball deal the 30 and 20 set here, not the body's default 10.
            Add<DragonController>(dragon.gameObject, "m_fireBreathDamage", 30, "m_fireballDamage", 20);

            // The dragon's animator as its controller asset holds it: a clip for each attack ID with its events.
            Animator a = dragon.GetComponent<Animator>();
            Host.AddState(a, "Idle", 1f, true);
            for (int i = 0; i < clips.Length; i++)
            {
                // id is copied inside the loop because the lambda below would otherwise capture
                // the single loop variable and see its final value. With the copy, each transition
                // tests its own AttackID from 1 to 4.
                int id = i + 1;
                Host.AddState(a, clips[i], 0.5f, false, null, Toggle("IsAttacking"));
                Host.AddTransition(a, "Idle", clips[i], trigger: "Attack", condition: x => x.GetInteger("AttackID") == id);
                Host.AddTransition(a, clips[i], "Idle", onExit: true);
                // Melee clips open their trigger at 0.2 passing the clip name, which matches a
                // trigger's m_id, and close it at 0.8. The fireball clip only fires its projectile
                // at 0.2.
                Host.AddAnimationEvent(a, clips[i], 0.2f, id < 4 ? "OnMeleeAttackBegin" : "OnFireProjectile", id < 4 ? clips[i] : null);
                if (id < 4) Host.AddAnimationEvent(a, clips[i], 0.8f, "OnMeleeAttackEnd");
            }
        });
        var taken = new List<int>();
        // Damage is recorded in the order it arrives, so the next assertion also checks the
        // sequence bite, tail, breath, fireball.
        guard.DamageTaken += (attacker, amount) => taken.Add(amount);

        // Bite and tail hit for the dragon's 10, the breath and the fireball for the fire it holds.
        Assert.True(Host.RunUntil(() => taken.Count == 4, 10f));
        // Bite and tail use the dragon's default physical damage of 10. Breath and fireball use
        // the controller's 30 and 20.
        Assert.Equal(new[] { 10, 10, 30, 20 }, taken);
        Assert.Same(guard.gameObject, ai.WorkingMemory.GetItem<GameObject>("opponent"));

        // Between attacks, the sleeping dragon struck by the guard wakes and staggers; its death clears the hit.
        ai.IsActive = false;
        Animator animator = dragon.GetComponent<Animator>();
        // With the AI inactive the test waits for any current clip to return to Idle before
        // striking, so no attack event overlaps the hit.
        Assert.True(Host.RunUntil(() => Host.CurrentState(animator) == "Idle", 2f));
        animator.SetBool("IsSleeping", true);
        sword.SetAttacker(guard);
        sword.OnEnableCollision();
        sword.transform.position = dragon.transform.position + Vector3.up;
        // One step with the armed sword inside the dragon's hitbox makes the sleeping dragon set
        // WakeUp and Hit.
        Host.Step();
        Assert.True(animator.GetBool("WakeUp"));
        Assert.True(animator.GetBool("Hit"));
        dragon.TakeDamage(guard, 500);
        // The killing damage clears Hit at once, without a step.
        Assert.False(animator.GetBool("Hit"));
    }

    [Fact]
    public void CompanionFollowsThePlayerAndTheSquadRelaysCallsAndElectsANewLeader()
    {
        Factions();
        PlayerCharacter player = null;
        Character companion = null;
        var members = new Character[3];
        SquadMember[] squad = new SquadMember[3];
        GameObject den = null;
        Host.Load(() =>
        {
            player = Player(Vector3.zero);
            companion = Body("Companion", Faction.Guard, new Vector3(5f, 0f, 5f));
            // The companion keeps an offset of (1, 0, -1) from the player.
            Add<CompanionNPC>(companion.gameObject, "m_followOffset", new Vector3(1f, 0f, -1f));
            // CloseEnoughDistance 0 makes the move end only at the follow target itself, not 1.2 m
            // short of it.
            Npc(companion, new MoveNode { MoveTarget = E("playerFollowTarget") }, new AICompanionFollowModule()).Motor.CloseEnoughDistance = 0f;
            den = new GameObject("Den");
            for (int i = 0; i < 3; i++)
            {
                // Three wolves stand at x 10, 11 and 12, more than 10 m from the player at the
                // origin.
                members[i] = Body("Wolf" + i, Faction.AggressiveAnimal, new Vector3(10f + i, 0f, 0f));
                AI wolf = Npc(members[i], null, new CreatureAggressiveAnimationModule());
                members[i].gameObject.AddComponent<CreatureControllerAggressive>();
                squad[i] = members[i].gameObject.AddComponent<SquadMember>();
                // Only the first wolf is handed the den as wanderAnchor. The member at index 1 is
                // expected to receive it through the squad.
                if (i == 0) wolf.WorkingMemory.SetItem("wanderAnchor", den);
            }
            // squad[0] leads, and m_canAssignNewLeader lets the squad pick another leader when the
            // leader dies.
            Add<SquadController>(new GameObject("Pack"), "m_squadMembers", squad, "m_squadLeader", squad[0], "m_canAssignNewLeader", true);
        });
        player.transform.position = new Vector3(0f, 0f, 10f);
        Host.Run(3f);
        // The player was moved to (0, 0, 10) after loading, so after 3 s at speed 3 the companion
        // stands at the player's position plus the offset, (1, 0, 9).
        Near(new Vector3(1f, 0f, 9f), companion.transform.position);

        Func<int, AI> mind = i => members[i].GetComponentInChildren<AIRig>().AI;
        Assert.True(mind(0).WorkingMemory.GetItem<bool>("iSquadLeader"));
        Assert.Same(members[0].gameObject, mind(2).WorkingMemory.GetItem<GameObject>("squadLeader"));
        Assert.Same(den, mind(1).WorkingMemory.GetItem<GameObject>("wanderAnchor"));
        // An assistance call from member 1 gives its opponent to the other members and leaves the
        // caller's own opponent unset.
        squad[1].RequestAssistance(player.gameObject);
        Assert.Same(player.gameObject, mind(0).WorkingMemory.GetItem<GameObject>("opponent"));
        Assert.Same(player.gameObject, mind(2).WorkingMemory.GetItem<GameObject>("opponent"));
        Assert.Null(mind(1).WorkingMemory.GetItem<GameObject>("opponent"));

        // The leader dies: another living member leads, and a flee no longer reaches the dead one.
        members[0].TakeDamage(player, 500);
        // The XOR requires exactly one of the two living wolves to lead after wolf 0 dies,
        // whichever one it is.
        Assert.True(mind(1).WorkingMemory.GetItem<bool>("iSquadLeader") ^ mind(2).WorkingMemory.GetItem<bool>("iSquadLeader"));
        squad[1].Flee();
        // A flee started by member 1 reaches only wolf 2: the dead leader and the caller stay
        // false.
        Assert.True(mind(2).WorkingMemory.GetItem<bool>("shouldFlee"));
        Assert.False(mind(0).WorkingMemory.GetItem<bool>("shouldFlee") || mind(1).WorkingMemory.GetItem<bool>("shouldFlee"));
    }

    [Fact]
    public void FlankersTakeFreeSlotsAroundTheirOpponentAndGiveThemBack()
    {
        // The tier has 4 slots over a radius of 270 at 3 m from the target. It is set by name
        // because its fields are private.
        var tier = new AttackHarnessTier();
        Host.Set(tier, "m_numberOfSlots", 4);
        Host.Set(tier, "m_radius", 270f);
        Host.Set(tier, "m_distance", 3f);
        GameObject target = null;
        AI[] flankers = new AI[2];
        Host.Load(() =>
        {
            Add<NavMeshRig>(new GameObject("NavMesh"), "m_size", new Vector3(20f, 0f, 20f));
            target = new GameObject("Target");
            // The attack slots get a default tier. Only the flanking tier is exercised.
            Add<AttackHarness>(target, "m_flankingSlots", tier, "m_attackSlots", new AttackHarnessTier());
            for (int i = 0; i < 2; i++)
            {
                // The tree occupies a flanking slot without needing line of sight, and vacates it
                // only while leave is true.
                flankers[i] = Npc(Body("Flanker" + i, Faction.Bandit, new Vector3(i, 0f, 5f)), new SequencerNode().With(
                    new OccupyFlankingSlot { Opponent = E("opponent"), FlankingSlot = E("flankingSlot"), RequireLineOfSight = E("false") },
                    new ConstraintNode { Constraint = E("leave") }.With(new VacateFlankingSlot { Opponent = E("opponent"), FlankingSlot = E("flankingSlot") })));
                flankers[i].WorkingMemory.SetItem("opponent", target);
                // -1 marks a flanker that holds no slot, both before occupying and after vacating.
                flankers[i].WorkingMemory.SetItem("flankingSlot", -1);
            }
        });
        // One step lets both flankers claim slots, which must differ.
        Host.Step();
        int a = flankers[0].WorkingMemory.GetItem<int>("flankingSlot"), b = flankers[1].WorkingMemory.GetItem<int>("flankingSlot");
        Assert.True(a >= 0 && b >= 0 && a != b);
        Near(target.GetComponent<AttackHarness>().GetFlankingSlotPosition(a), flankers[0].WorkingMemory.GetItem<Vector3>("flankingSlotPosition"));
        // The slot position lies the tier's m_distance of 3 m from the target.
        Assert.Equal(3f, Vector3.Distance(target.transform.position, flankers[0].WorkingMemory.GetItem<Vector3>("flankingSlotPosition")), 3);

        // Leaving gives every slot back.
        foreach (AI f in flankers) f.WorkingMemory.SetItem("leave", true);
        Host.Step();
        Assert.Equal(-1, flankers[0].WorkingMemory.GetItem<int>("flankingSlot"));
        // The tier is read back from the harness, so the check covers what the harness itself
        // holds and all 4 slots must be free.
        tier = Host.Get<AttackHarnessTier>(target.GetComponent<AttackHarness>(), "m_flankingSlots");
        for (int i = 0; i < 4; i++) Assert.True(tier.IsSlotEmpty(i));
    }

    [Fact]
    public void RespawnTestSpawnsItsGroupOnInteractionAndComesBackWhenAllAreDead()
    {
        Factions();
        // The template is a bare bandit Character with default stats and no AI.
        var template = Host.Prefab("Bandit", go => Add<Character>(go, "m_stats", Stats(), "m_faction", Faction.Bandit));
        PlayerCharacter player = null;
        AIRespawnTest spawner = null;
        GameObject prompt = null;
        Text message = null;
        Host.Load(() =>
        {
            prompt = new GameObject("Prompt");
            message = prompt.AddComponent<Text>();
            Add<UIInterface>(new GameObject("HUD"), "m_interactPrompt", prompt, "m_interactMessage", message);
            // The player starts 5 m from the spawner, outside its 4 m box, which reaches 2 m from
            // its centre.
            player = Player(new Vector3(0f, 0f, -5f));
            // Two templates mean two bandits per spawn, and the title is what the prompt shows.
            spawner = Add<AIRespawnTest>(Box(new GameObject("Spawner"), "Zone", Vector3.zero, new Vector3(4f, 4f, 4f)), "m_title", "Fight bandits", "m_templates", new[] { template, template });
            // PersistentEnemyDeath is created only to check that it logs that it is no longer
            // supported.
            new GameObject("Persistent").AddComponent<PersistentEnemyDeath>();
        });
        Assert.Contains(Host.Logs, l => l.Contains("PersistentEnemyDeath is no longer supported"));
        // The prompt is hidden first, so showing it after the player steps into the zone proves
        // the zone turned it on.
        prompt.SetActive(false);
        player.transform.position = Vector3.zero;
        Host.Step();
        Assert.True(prompt.activeSelf);
        Assert.Equal("Fight bandits", message.text);

        ((IIntractableItem)spawner).Interact();
        // Interacting hides both the spawner and the prompt.
        Assert.False(spawner.gameObject.activeSelf || prompt.activeSelf);
        // Only the spawned characters belong to the Bandit faction here, so two are expected.
        var spawned = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Character>(), c => c.Faction == Faction.Bandit);
        Assert.Equal(2, spawned.Length);
        spawned[0].TakeDamage(player, 500);
        // With one bandit still alive the spawner stays hidden. It returns once the second one
        // dies.
        Assert.False(spawner.gameObject.activeSelf);
        spawned[1].TakeDamage(player, 500);
        Assert.True(spawner.gameObject.activeSelf);
    }

    [Fact]
    public void DynamicSpawnBringsItsGroupWhenThePlayerComesKeepsTheirHealthAndClearsThePlayersEnemiesWhenItLeaves()
    {
        Factions();
        var template = Host.Prefab("Wolf", go =>
        {
            // The wolf template carries an AIRig child and dissolves its body 0.5 s after death.
            Add<Character>(go, "m_stats", Stats(), "m_faction", Faction.Predator_Wolf);
            Child(go, "AI", Vector3.zero).AddComponent<AIRig>();
            Add<DisolveBodyOnCharacterDeath>(go, "m_delay", 0.5f);
        });
        PlayerCharacter player = null;
        Host.Load(() =>
        {
            // At -30 the player is beyond both the 10 m spawn radius and the 15 m despawn radius.
            player = Player(new Vector3(0f, 0f, -30f));
            // The single Fixed entry spawns one wolf. The 5 m combat radius is passed but not
            // checked here.
            Add<DynamicCharacterSpawn>(new GameObject("Spawn"), "m_spawnRadius", 10f, "m_despawnRadius", 15f, "m_combatRadius", 5f,
                "m_entries", new[] { new DynamicCharacterSpawn.SpawnEntry { template = template, spawnMode = DynamicCharacterSpawn.SpawnMode.Fixed } });
        });
        Func<Character[]> wolves = () => Array.FindAll(UnityEngine.Object.FindObjectsOfType<Character>(), c => c.Faction == Faction.Predator_Wolf);
        Host.Step();
        Assert.Empty(wolves());

        player.transform.position = Vector3.zero;
        Host.Run(0.2f);
        Character wolf = Assert.Single(wolves());
        // 60 damage leaves the wolf at 40 of its 100 health, and registering it puts the player in
        // combat.
        wolf.TakeDamage(player, 60);
        var combat = player.GetComponent<PlayerCombatController>();
        combat.OnRegisterEnemy(wolf);

        // Moving back to -30, beyond 15 m, removes the wolf and clears the player's enemies.
        player.transform.position = new Vector3(0f, 0f, -30f);
        Host.Run(0.2f);
        Assert.Empty(wolves());
        Assert.False(combat.IsInCombat);

        player.transform.position = Vector3.zero;
        Host.Run(0.2f);
        wolf = Assert.Single(wolves());
        // The respawned wolf comes back with the 40 health it left with, not a fresh 100.
        Assert.Equal(40, wolf.Health);
        wolf.TakeDamage(player, 40);
        // One second covers the 0.5 s dissolve delay, after which no wolf remains.
        Host.Run(1f);
        Assert.Empty(wolves());
    }

    [Fact]
    public void MoveToClickSendsTheAgentWhereTheGroundIsClickedAndSelectionWakesTheAgent()
    {
        Factions();
        AIRig rig = null;
        Transform marker = null;
        Camera camera = null;
        GameObject agentRoot = null, prompt = null;
        AISelectionTest selection = null;
        PlayerCharacter player = null;
        Host.Load(() =>
        {
            camera = new GameObject("Camera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 10f, 0f);
            // The camera sits 10 m up and is pitched 90 degrees to look straight down at the
            // origin.
            camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            var ground = new GameObject("Ground");
            // The ground is on layer 8, which the mask 1 << 8 (256) selects. Its 0.1 m thick box
            // puts the top surface at y 0.05.
            ground.layer = 8;
            ground.AddComponent<BoxCollider>().size = new Vector3(50f, 0.1f, 50f);
            rig = new GameObject("Agent").AddComponent<AIRig>();
            marker = new GameObject("Marker").transform;
            var click = new GameObject("Click").AddComponent<AIMoveToClick>();
            click.mainCamera = camera;
            click.aiRig = rig;
            click.clickMarker = marker;
            click.groundMask = 1 << 8;
            // The prompt gets its own Text as the message, and the player starts 6 m from the
            // selector.
            prompt = new GameObject("Prompt");
            Add<UIInterface>(new GameObject("HUD"), "m_interactPrompt", prompt, "m_interactMessage", prompt.AddComponent<Text>());
            player = Player(new Vector3(0f, 0f, -6f));
            agentRoot = new GameObject("AIRoot");
            // The agent root starts inactive, so activating it proves selection woke it.
            agentRoot.SetActive(false);
            prompt.SetActive(false);
            // The selector's 2 by 4 by 2 zone is centred at z 3.
            selection = Add<AISelectionTest>(Box(new GameObject("Selector"), "Zone", new Vector3(0f, 0f, 3f), new Vector3(2f, 4f, 2f)), "m_title", "Select", "m_aiRoot", agentRoot);
        });
        Host.Step();
        // With no click yet, the marker stays hidden.
        Assert.False(marker.gameObject.activeSelf);
        // Pressing at the centre of the screen casts straight down onto the ground top, so the
        // destination becomes (0, 0.05, 0).
        Host.SetMouse(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f), true);
        Host.Step();
        Assert.True(marker.gameObject.activeSelf);
        Near(new Vector3(0f, 0.05f, 0f), rig.AI.WorkingMemory.GetItem<Vector3>("destination"));
        // The mouse is released so no further click reaches the next steps.
        Host.SetMouse(Vector3.zero, false);

        // The player is moved to the selector zone's centre at z 3, which shows the prompt.
        player.transform.position = new Vector3(0f, 0f, 3f);
        Host.Step();
        Assert.True(prompt.activeSelf);
        ((IIntractableItem)selection).Interact();
        Assert.True(agentRoot.activeSelf);
        // After interacting, the selector and its prompt are hidden and the agent root is active.
        Assert.False(selection.gameObject.activeSelf || prompt.activeSelf);
    }

    [Fact]
    public void AISoundsPlayTheirGroupsAtTheirEvents()
    {
        var voices = new Dictionary<string, SoundGroupVariation>();
        GameObject soldier = null, deer = null;
        Host.Load(() =>
        {
            // Each group gets one variation whose clip is 5 s long, so it is still playing after
            // the 0.3 s run that checks it.
            var ma = new GameObject("MasterAudio").AddComponent<MasterAudio>();
            foreach (string name in new[] { "Sheathe", "Unsheathe", "Taunt", "Hit", "Die", "Bleat" })
            {
                var group = Child(ma.gameObject, name, Vector3.zero);
                group.AddComponent<MasterAudioGroup>();
                voices[name] = Child(group, name + "1", Vector3.zero).AddComponent<SoundGroupVariation>();
                voices[name].VarAudio.clip = Host.NewAudioClip(name, 5f);
            }
            soldier = new GameObject("Soldier");
            Add<AIAudioController>(soldier, "m_sheatheGroup", "Sheathe", "m_unsheatheGroup", "Unsheathe", "m_tauntGroup", "Taunt", "m_hitGroup", "Hit", "m_dieGroup", "Die");
            deer = new GameObject("Deer");
            Add<AIAudioControllerPassive>(deer, "m_dieGroup", "Bleat");
            // The ranged audio controller is created only to check its log asking for
            // AIAudioController instead.
            new GameObject("Archer").AddComponent<AIAudioControllerRanged>();
        });
        Assert.Contains(Host.Logs, l => l.Contains("Please use AIAudioController instead"));
        var events = new[] { "OnPutWeaponInMountSlot", "OnTakeWeaponFromMountSlot", "OnPlayHitSound", "OnPlayDieSound", "OnTauntOpponent" };
        // Events and groups are paired by index: sheathe, unsheathe, hit, die, then taunt.
        var groups = new[] { "Sheathe", "Unsheathe", "Hit", "Die", "Taunt" };
        for (int i = 0; i < events.Length; i++)
        {
            // Each group is checked silent before its event, so a sound started by an earlier
            // event cannot pass the check.
            Assert.False(voices[groups[i]].VarAudio.isPlaying);
            Host.AnimationEvent(soldier, events[i]);
            Host.Run(0.3f);
            Assert.True(voices[groups[i]].VarAudio.isPlaying, groups[i]);
        }
        // The deer's controller plays Bleat as its die group, and it is checked without running
        // any time.
        Host.AnimationEvent(deer, "OnPlayDieSound");
        Assert.True(voices["Bleat"].VarAudio.isPlaying);
    }
}
