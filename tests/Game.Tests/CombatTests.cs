/*
 * Exercises the combat code through small scenes built inside Host.Load. Static helpers assemble
 * the pieces: stat blocks, a faction table, characters with hitboxes, swords, effect and
 * projectile prefabs, and popups. Each Fact then moves, steps or runs the scene and asserts
 * health, events, targets, music and visuals. Factions runs before Host.Load in the tests that
 * need it, because it registers the table at the path the damage rules read. Swing is the shared
 * way a blade meets a target: open the collision window, overlap, step, close the window, move
 * back, step.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using System.Reflection;
using Beldavik.Tests;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class CombatTests : SceneTest
{
    /// <summary>
    /// Turns Host.ThrowExceptions on for every test in this class; Dispose turns it off again
    /// before the base cleanup runs.
    /// </summary>
    public CombatTests() { Host.ThrowExceptions = true; }

    public override void Dispose() { Host.ThrowExceptions = false; base.Dispose(); }

    /// <summary>Records the hits the character is told of, as an AI controller would get them.</summary>
    class HitLog : MonoBehaviour
    {
        /// <summary>
        /// Every hit in order of arrival; tests read hits[0] or check that the list stays empty
        /// when an ally is struck.
        /// </summary>
        public List<AttackHitInfo> hits = new List<AttackHitInfo>();
        /// <summary>
        /// Private and never called here, so it is reached through Unity's message dispatch by its
        /// name, which therefore must not change.
        /// </summary>
        void OnHitByAttack(AttackHitInfo hitInfo) { hits.Add(hitInfo); }
    }

    /// <summary>
    /// Adds 5 AttackPower when applied and takes the same 5 off on removal, so an apply/remove pair
    /// leaves the stat where it started.
    /// </summary>
    class AttackBuff : Buff
    {
        public override void Apply(CharacterStats stats) { stats.AttackPower += 5; }
        public override void Remove(CharacterStats stats) { stats.AttackPower -= 5; }
    }

    /// <summary>A stat block as the inspector holds it: 100 health, 10 physical damage, the given fields.</summary>
    static CharacterStats Stats(params object[] fields)
    {
        var stats = new CharacterStats();
        // Reset runs before any field is written, so the defaults and the caller's fields below
        // overwrite whatever it sets.
        stats.Reset();
        // Name/value pairs. The defaults are written first and the caller's fields after, so a
        // field named in both ends with the caller's value; for example, Stats("m_maxHealth", 40)
        // gives 40 health.
        object[] all = new object[] { "m_maxHealth", 100, "m_maxEnergy", 100, "m_physicalDamage", new IntRange(10, 10), "m_magicalDamage", new IntRange(0, 0) };
        // Each list is walked two entries at a time, so fields must come in pairs, each with a
        // string name first.
        foreach (object[] list in new[] { all, fields })
            for (int i = 0; i < list.Length; i += 2) Host.Set(stats, (string)list[i], list[i + 1]);
        return stats;
    }

    /// <summary>The faction table as the editor saves it, registered where the damage rules load it:
    /// the player is the bandits' enemy, the companion's ally and the townsfolk's neutral.</summary>
    static FactionSettings Factions()
    {
        var settings = ScriptableObject.CreateInstance<FactionSettings>();
        // Mask is a non-public nested type, so the tables are built by reflection.
        Type maskType = typeof(FactionSettings).GetNestedType("Mask", BindingFlags.NonPublic);
        foreach (string table in new[] { "m_conflictMasks", "m_allianceMasks", "m_neutralityMasks" })
        {
            // Thirteen masks of thirteen flags each: the row is the first faction's index, the
            // column the second's, and all flags stay false until set below.
            Array masks = Array.CreateInstance(maskType, 13);
            for (int i = 0; i < 13; i++)
            {
                object mask = Activator.CreateInstance(maskType);
                Host.Set(mask, "data", new bool[13]);
                masks.SetValue(mask, i);
            }
            Host.Set(settings, table, masks);
        }
        // Marks table[index of a].data[index of b]. A relation holds only in the direction
        // written, which is why the conflict is set both ways while alliance and neutrality are
        // set from the player only.
        Action<string, Faction, Faction> set = (table, a, b) =>
            Host.Get<bool[]>(Host.Get<Array>(settings, table).GetValue(FactionUtils.GetFactionIndex(a)), "data")[FactionUtils.GetFactionIndex(b)] = true;
        set("m_conflictMasks", Faction.Player, Faction.Bandit);
        set("m_conflictMasks", Faction.Bandit, Faction.Player);
        set("m_allianceMasks", Faction.Player, Faction.Companion);
        set("m_neutralityMasks", Faction.Player, Faction.TownNPC);
        // Registered at the path the damage rules load from, so the characters built afterwards
        // see this table; the registered instance is returned.
        return (FactionSettings)Host.RegisterResource(RPGUtils.FACTION_SETTINGS_PATH, settings);
    }

    /// <summary>A character with a hitbox around its body, facing the way given.</summary>
    static T Fighter<T>(string name, Faction faction, Vector3 position, float facing, CharacterStats stats) where T : Character
    {
        var go = new GameObject(name);
        // Only a fighter named Player gets the Player tag; every other one is tagged Enemy.
        go.tag = name == "Player" ? "Player" : "Enemy";
        go.transform.position = position;
        // facing is a yaw in degrees: 0 looks down +z and 180 looks back toward -z, which the
        // tests use to decide who faces whom.
        go.transform.rotation = Quaternion.Euler(0f, facing, 0f);
        var character = Add<T>(go, "m_stats", stats, "m_faction", faction);
        // The hitbox is a 1 x 2 x 1 box centred one unit above the feet, parented to the
        // character, with m_root set to the character object.
        Add<CharacterHitbox>(Box("Hitbox", position + Vector3.up, new Vector3(1f, 2f, 1f), go.transform), "m_root", go);
        return character;
    }

    static PlayerCharacter Player(CharacterStats stats, Vector3 position = default(Vector3))
    {
        var player = Fighter<PlayerCharacter>("Player", Faction.Player, position, 0f, stats);
        // The PlayerCombatController added here is where tests read CurrentTarget and IsInCombat.
        player.gameObject.AddComponent<PlayerController>();
        player.gameObject.AddComponent<PlayerCombatController>();
        return player;
    }

    static GameObject Effect(string name)
    {
        // Two prefabs: a pooled particle system, and a CombatVisualEffect that uses it as its
        // template; that particle system is what AnyPlaying later finds.
        var particles = Host.Prefab(name + "Particles", go => { go.AddComponent<ParticleSystem>(); go.AddComponent<PooledParticleEffect>(); });
        return Host.Prefab(name, go => Add<CombatVisualEffect>(go, "m_particleEffectTemplate", particles));
    }

    static DamagePopupManager Popups()
    {
        // The first test reads the damage number from a Text under the manager, which comes from
        // this Popup prefab.
        var popup = Host.Prefab("Popup", go => Add<DamagePopup>(go, "m_text", go.AddComponent<Text>()));
        return Add<DamagePopupManager>(new GameObject("Popups"), "m_damagePopupPrefab", popup);
    }

    static SwordStatus Sword(Character owner)
    {
        // A thin 0.2 x 0.2 x 1 blade one unit up and half a unit along +z from the owner, not
        // parented to it; each test calls SetAttacker on it separately.
        return Add<SwordStatus>(Box("Sword", owner.transform.position + new Vector3(0f, 1f, 0.5f), new Vector3(0.2f, 0.2f, 1f)));
    }

    /// <summary>One swing: the collision window opens, the blade moves into the target and back.</summary>
    static void Swing(SwordStatus sword, Character target)
    {
        // The rest position is kept so the blade can return outside the target after the swing.
        Vector3 rest = sword.transform.position;
        // The window opens before the blade moves in, so the overlap happens while collision is
        // enabled.
        sword.OnEnableCollision();
        sword.transform.position = target.transform.position + Vector3.up;
        // One step lets physics report the overlap and the hit be applied.
        Host.Step();
        sword.OnDisableCollision();
        sword.transform.position = rest;
        // The second step, with the blade back at rest, ends the contact, so a following Swing on
        // the same target is a new touch.
        Host.Step();
    }

    /// <summary>The dragon's fireball as its prefab holds it: a pooled projectile flying forward that goes back to its
    /// pool when it hits.</summary>
    internal static GameObject Fireball()
    {
        return Host.Prefab("Fireball", go =>
        {
            // A trigger sphere, so it overlaps hitboxes instead of bouncing off them.
            go.AddComponent<SphereCollider>().isTrigger = true;
            var pooled = Add<PooledProjectile>(go, "m_lifespan", 5f);
            Add<ArrowController>(go, "m_direction", Vector3.forward, "m_speed", 10f);
            // When DragonFireballStatus raises m_onCollided, the pooled projectile's Expire runs;
            // the fireball test relies on this to see the instance deactivated and reused.
            Host.AddPersistentListener(Host.Get<UnityEvent>(go.AddComponent<DragonFireballStatus>(), "m_onCollided"), pooled, "Expire");
        });
    }

    /// <summary>
    /// True if any ParticleSystem in the scene is playing; the first test uses it to detect the
    /// block's spark effect.
    /// </summary>
    static bool AnyPlaying() { return Array.Exists(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.isPlaying); }

    [Fact]
    public void SwordHitDamagesByTheStatsShowsTheNumberTellsTheDefenderAndABlockFromTheFrontTakesItsShare()
    {
        Factions();
        PlayerCharacter player = null;
        Character dummy = null;
        SwordStatus sword = null;
        DamagePopupManager popups = null;
        Host.Load(() =>
        {
            popups = Popups();
            player = Player(Stats("m_attackPower", 5));
            dummy = Fighter<Character>("Dummy", Faction.Bandit, new Vector3(0f, 0f, 3f), 180f, Stats("m_armor", 25, "m_blockReduction", 50));
            // The spark effect sits on the dummy's hitbox through BlockStatus, and the test
            // expects it to play only once the dummy blocks.
            Add<BlockStatus>(dummy.transform.Find("Hitbox").gameObject, "m_hitEffectPrefab", Effect("Sparks"));
            dummy.gameObject.AddComponent<HitLog>();
            sword = Sword(player);
        });
        // The hit info and the player's CurrentTarget asserted below both come back to the
        // attacker set here.
        sword.SetAttacker(player);

        Swing(sword, dummy);
        // 10 damage, +50% for 5 attack power, less 20% for 25 armor.
        Assert.Equal(88, dummy.Health);
        Assert.Equal("12", popups.GetComponentInChildren<Text>().text);
        AttackHitInfo hit = dummy.GetComponent<HitLog>().hits[0];
        Assert.Same(player, hit.attacker);
        // The dummy faces yaw 180, toward the player at the origin, so the swing arrives from the
        // front.
        Assert.Equal(AttackDirection.Front, hit.direction);
        Assert.Same(dummy, player.GetComponent<CombatController>().CurrentTarget);
        // No sparks yet, because the first hit was not blocked.
        Assert.False(AnyPlaying());

        dummy.IsBlocking = true;
        Swing(sword, dummy);
        // Blocked from the front, the same 12 is halved by the 50 block reduction: 88 - 6 = 82.
        Assert.Equal(82, dummy.Health);
        Assert.True(AnyPlaying());
    }

    [Fact]
    public void DamageRulesBlockOnlyFromTheFrontOrFlankStopAtZeroAndLeaveTheDeadAlone()
    {
        Factions();
        Character attacker = null, defender = null;
        Host.Load(() =>
        {
            // The attacker stands 2 m behind the defender, both facing +z, and every one of its
            // hits is critical for +50%.
            attacker = Fighter<Character>("Attacker", Faction.Bandit, new Vector3(0f, 0f, -2f), 0f, Stats("m_criticalChance", 100, "m_criticalDamage", 50));
            defender = Fighter<Character>("Defender", Faction.Player, Vector3.zero, 0f, Stats("m_maxHealth", 40, "m_blockReduction", 100));
        });
        // taken starts at -1, so an asserted 0 shows that DamageTaken fired with zero damage
        // rather than not firing at all.
        int depleted = 0, taken = -1, damage;
        bool critical;
        defender.HealthDepleted += c => depleted++;
        defender.DamageTaken += (a, amount) => taken = amount;
        defender.IsBlocking = true;
        // canBeBlocked is set, so only the direction decides whether the block applies.
        var hit = new AttackHitInfo { attacker = attacker, canBeBlocked = true, direction = Utility.FindAttackDirection(attacker.transform, defender.transform) };

        // From behind the block does nothing; the critical hit adds half.
        Assert.Equal(AttackDirection.Rear, hit.direction);
        RPGUtils.CalculateStandardDamage(defender, attacker, hit, out damage, out critical);
        Assert.True(critical);
        // 10 physical damage plus half of it is 15, which takes the 40 health down to 25.
        Assert.Equal(15, damage);
        Assert.Equal(25, defender.Health);

        // Turning the defender to yaw 90 puts the attacker on its side.
        defender.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        hit.direction = Utility.FindAttackDirection(attacker.transform, defender.transform);
        Assert.Equal(AttackDirection.Flank, hit.direction);
        RPGUtils.CalculateStandardDamage(defender, attacker, hit, out damage, out critical);
        // The 100 block reduction removes the whole flank hit; DamageTaken still reports 0 and
        // health stays 25.
        Assert.Equal(0, damage);
        Assert.Equal(0, taken);
        Assert.Equal(25, defender.Health);

        // 100 damage on 25 health stops at 0 and raises HealthDepleted once.
        defender.TakeDamage(attacker, 100);
        Assert.Equal(0, defender.Health);
        defender.IsBlocking = false;
        // Once the defender is dead, even an unblocked hit computes 0 and a direct TakeDamage
        // changes nothing: taken keeps the earlier 100 and depleted stays 1.
        RPGUtils.CalculateStandardDamage(defender, attacker, hit, out damage, out critical);
        defender.TakeDamage(null, 5);
        Assert.Equal(0, damage);
        Assert.Equal(100, taken);
        Assert.Equal(1, depleted);
    }

    [Fact]
    public void CharacterRegeneratesByItsRatesAndKeepsABuffOnItsStatsUntilItRunsOut()
    {
        Character character = null;
        Host.Load(() => character = Fighter<Character>("Knight", Faction.Guard, Vector3.zero, 0f, Stats("m_healthRegenRate", 10, "m_energyRegenRate", 20)));
        // 50 damage leaves 50 health, and RestoreEnergy with -100 drains the 100 energy to 0.
        character.TakeDamage(null, 50);
        character.RestoreEnergy(-100);
        character.AllowEnergyRegen = false;
        // One second in 0.1 s steps: health regains 10 per second to reach 60, while energy stays
        // 0 because its regeneration is switched off.
        Host.Run(1f, 0.1f);
        Assert.Equal(60, character.Health);
        Assert.Equal(0, character.Energy);
        character.AllowEnergyRegen = true;
        Host.Run(1f, 0.1f);
        // With regeneration back on, 20 per second for one second gives 20 energy.
        Assert.Equal(20, character.Energy);

        var buff = new AttackBuff { Duration = 2f };
        int done = 0;
        buff.Done += b => done++;
        character.AddBuff(buff);
        // Adding the same buff instance twice applies it once, so AttackPower is 5, not 10.
        character.AddBuff(buff);
        Assert.Equal(5, character.Stats.AttackPower);
        Host.Run(2.1f, 0.1f);
        // After its 2 s duration the buff is removed, taking the 5 back, and Done fires once.
        Assert.Equal(0, character.Stats.AttackPower);
        Assert.Equal(1, done);
    }

    [Fact]
    public void CombatProjectileFiresPooledFireballsThatBurnWhomTheyHitAndReturnAndBulletsThatFindTheirTarget()
    {
        Factions();
        var fireball = Fireball();
        var bullet = Host.Prefab("Bullet", go =>
        {
            go.AddComponent<PooledProjectile>();
            // A mask of -1 collides with every layer; the bullet reaches up to 20 m with a 0.2
            // radius and spawns the Flash effect on a hit.
            Add<SkillBulletController>(go, "m_collisionMask", (LayerMask)(-1), "m_range", 20f, "m_collisionRadius", 0.2f, "m_spawnHitEffectPrefab", Effect("Flash"));
        });
        Character dragon = null, dummy = null;
        CombatProjectile fireballs = null, bullets = null;
        Host.Load(() =>
        {
            dragon = Fighter<Character>("Dragon", Faction.Predator_Dragon, Vector3.zero, 0f, Stats());
            var mouth = new GameObject("Mouth");
            mouth.transform.SetParent(dragon.transform, false);
            mouth.transform.localPosition = new Vector3(0f, 1f, 1.5f);
            fireballs = Add<CombatProjectile>(mouth, "m_projectileTemplate", fireball);
            Add<DragonFireBreath>(mouth, "m_unarmedAttackTriggers", new List<UnarmedAttackStatus>());
            // The dragon's AI memory lives on this rig; the test writes the opponent into it
            // below.
            new GameObject("AI").AddComponent<RAIN.Core.AIRig>().transform.SetParent(dragon.transform, false);
            // 40 fireball damage, halved by the dummy's 50 fire resistance, leaves 80 of its 100
            // health.
            Add<DragonController>(dragon.gameObject, "m_fireballDamage", 40);
            bullets = Add<CombatProjectile>(new GameObject("Rifle"), "m_projectileTemplate", bullet);
            dummy = Fighter<Character>("Dummy", Faction.Bandit, new Vector3(0f, 0f, 6f), 180f, Stats("m_fireResistance", 50));
        });

        // the fireball clip's event throws one at the opponent the dragon's AI holds.
        dragon.GetComponentInChildren<RAIN.Core.AIRig>().AI.WorkingMemory.SetItem("opponent", dummy.gameObject);
        Host.AnimationEvent(dragon.gameObject, "OnFireProjectile");
        // The fired instance is found in the scene so that its reuse can be checked after it
        // expires.
        PooledProjectile ball = UnityEngine.Object.FindObjectOfType<DragonFireballStatus>().GetComponent<PooledProjectile>();
        // Runs for up to 2 s, until the pool has no live instance, meaning the fireball has hit
        // and expired.
        Assert.True(Host.RunUntil(() => !fireballs.AnyActiveInstances, 2f));
        Assert.Equal(80, dummy.Health);
        Assert.False(ball.gameObject.activeSelf);
        // The next Spawn hands back the same deactivated object instead of creating a new one.
        Assert.Same(ball, fireballs.Spawn());

        PooledProjectile shot = bullets.Spawn();
        GameObject hitObject = null;
        shot.GetComponent<SkillBulletController>().Collided += (controller, hit) => hitObject = hit.gameObject;
        // Fired from the dragon's mouth height toward the dummy's chest at z 6; the Collided
        // handler records the object that was hit.
        bullets.Fire(shot, dragon, new Vector3(0f, 1f, 1.5f), null, new Vector3(0f, 1f, 6f));
        Assert.Same(dummy.gameObject, hitObject);
    }

    [Fact]
    public void UnarmedTriggersBiteWhomTheyTouchDuringTheAttackAndTheDragonsBreathBurnsWhomItCovers()
    {
        Factions();
        PlayerCharacter player = null;
        Character wolf = null, dragon = null;
        DragonFireBreath breath = null;
        ParticleSystem fire = null;
        Host.Load(() =>
        {
            Popups();
            player = Player(Stats(), new Vector3(0f, 0f, 1.5f));
            wolf = Fighter<Character>("Wolf", Faction.Predator_Wolf, Vector3.zero, 0f, Stats("m_physicalDamage", new IntRange(8, 8)));
            var jaw = Add<UnarmedAttackTrigger>(Box("Jaw", new Vector3(0f, 1f, 1f), Vector3.one * 0.6f, wolf.transform), "m_id", "Bite");
            Add<UnarmedAttackController>(wolf.gameObject, "m_unarmedAttackTriggers", new List<UnarmedAttackStatus> { jaw });

            dragon = Fighter<Character>("Dragon", Faction.Predator_Dragon, new Vector3(0f, 0f, 6f), 180f, Stats());
            var volume = Add<DragonFireBreathAttackTrigger>(Box("Flames", new Vector3(0f, 1f, 2.5f), new Vector3(2f, 2f, 3f), dragon.transform));
            fire = volume.gameObject.AddComponent<ParticleSystem>();
            breath = Add<DragonFireBreath>(new GameObject("Breath"), "m_id", "FireBreath", "m_fireEffect", fire,
                "m_unarmedAttackTriggers", new List<UnarmedAttackStatus> { volume });
            breath.transform.SetParent(dragon.transform, false);
            Add<UnarmedAttackController>(dragon.gameObject, "m_unarmedAttackTriggers", new List<UnarmedAttackStatus> { breath });
            Add<DragonController>(dragon.gameObject, "m_fireBreathDamage", 30);
        });
        // One step lets the newly placed triggers start overlapping.
        Host.Step();

        // The jaw already touches the player, yet health stays 100, because contact only counts
        // inside an attack window.
        Host.Step();
        Assert.Equal(100, player.Health);
        // Between the Begin event carrying the Bite id and the End event, one step of contact
        // deals the wolf's 8 damage: 100 to 92.
        Host.AnimationEvent(wolf.gameObject, "OnMeleeAttackBegin", "Bite");
        Host.Step();
        Host.AnimationEvent(wolf.gameObject, "OnMeleeAttackEnd");
        Assert.Equal(92, player.Health);

        // the breath burns for the damage the dragon's controller holds.
        Host.AnimationEvent(dragon.gameObject, "OnMeleeAttackBegin", "FireBreath");
        // The FireBreath begin event starts the fire particle system, and the end event stops it
        // again.
        Assert.True(fire.isPlaying);
        Host.Run(0.5f);
        Host.AnimationEvent(dragon.gameObject, "OnMeleeAttackEnd");
        Assert.False(fire.isPlaying);
        // 30 from the dragon controller's m_fireBreathDamage over the half second: 92 - 30 = 62.
        Assert.Equal(62, player.Health);
    }

    [Fact]
    public void FactionsTellEnemiesAlliesAndNeutralsAndAHitOnAnAllyDoesNothing()
    {
        FactionSettings factions = Factions();
        PlayerCharacter player = null;
        Character companion = null, villager = null, bandit = null;
        SwordStatus sword = null;
        Host.Load(() =>
        {
            Popups();
            player = Player(Stats());
            companion = Fighter<Character>("Companion", Faction.Companion, new Vector3(0f, 0f, 3f), 0f, Stats());
            villager = Fighter<Character>("Villager", Faction.TownNPC, new Vector3(3f, 0f, 3f), 0f, Stats());
            bandit = Fighter<Character>("Bandit", Faction.Bandit, new Vector3(-3f, 0f, 3f), 0f, Stats());
            companion.gameObject.AddComponent<HitLog>();
            sword = Sword(player);
        });
        Assert.True(factions.AreCharactersEnemies(player, bandit));
        Assert.True(factions.AreCharactersAllies(player, companion));
        Assert.True(factions.AreCharactersNeutral(player, villager));
        Assert.False(factions.AreCharactersEnemies(player, villager));
        // No character may damage itself.
        Assert.False(RPGUtils.IsAllowedToDoDamage(player, player));

        sword.SetAttacker(player);
        Swing(sword, companion);
        // The companion is an ally, so the swing neither lowers its health nor reaches its HitLog.
        Assert.Equal(100, companion.Health);
        Assert.Empty(companion.GetComponent<HitLog>().hits);
        Swing(sword, villager);
        // The villager is only neutral, so the sword's 10 damage lands: 100 to 90.
        Assert.Equal(90, villager.Health);
    }

    [Fact]
    public void CombatControllersRegisterLivingEnemiesKeepATargetAndStartAndEndCombat()
    {
        Character a = null, b = null, dead = null;
        PlayerCombatController combat = null;
        AICombatController guard = null;
        PlaylistController music = null;
        Host.Load(() =>
        {
            combat = Player(Stats()).GetComponent<PlayerCombatController>();
            a = Fighter<Character>("A", Faction.Bandit, Vector3.one, 0f, Stats());
            b = Fighter<Character>("B", Faction.Bandit, Vector3.one * 2f, 0f, Stats());
            dead = Fighter<Character>("Dead", Faction.Bandit, Vector3.one * 3f, 0f, Stats());
            guard = a.gameObject.AddComponent<AICombatController>();
            var ma = new GameObject("MasterAudio").AddComponent<MasterAudio>();
            Host.Set(ma, "m_musicPlaylists", new List<Playlist> { new Playlist { playlistName = "Exploration", songs = { Host.NewAudioClip("e", 60f) } }, new Playlist { playlistName = "Combat", songs = { Host.NewAudioClip("c", 60f) } } });
            music = new GameObject("Music").AddComponent<PlaylistController>();
            Host.Set(music, "m_startPlaylistName", "Exploration");
            var combatMusic = new GameObject("CombatMusic").AddComponent<CombatMusic>();
            Host.Set(combatMusic, "m_combatPlaylistNames", new[] { "Combat" });
            Host.Set(combatMusic, "m_explorationPlaylistName", "Exploration");
        });
        // One step after Load, before the combat events are hooked up.
        Host.Step();
        int started = 0, ended = 0;
        combat.CombatStarted += () => started++;
        combat.CombatEnded += () => ended++;
        // dead is killed before registration, so registering it must fail.
        dead.TakeDamage(null, 100);

        Assert.False(combat.OnRegisterEnemy(dead));
        Assert.True(combat.OnRegisterEnemy(a));
        Assert.True(combat.OnRegisterEnemy(b));
        // Registering b a second time returns false; a, the first living enemy registered, is the
        // target.
        Assert.False(combat.OnRegisterEnemy(b));
        Assert.Same(a, combat.CurrentTarget);
        // A dead character is refused as target, and a stays.
        combat.CurrentTarget = dead;
        Assert.Same(a, combat.CurrentTarget);
        // Removing the current target moves the target on to the remaining enemy, b.
        Assert.True(combat.OnUnregisterEnemy(a));
        Assert.Same(b, combat.CurrentTarget);
        Assert.Equal(1, started);
        // Combat started once, on the first registration, and CombatMusic switched to the Combat
        // playlist.
        Assert.Equal("Combat", music.PlaylistName);
        combat.ClearEnemies();
        // Clearing twice ends combat only once and brings back the Exploration playlist.
        combat.ClearEnemies();
        Assert.Null(combat.CurrentTarget);
        Assert.False(combat.IsInCombat);
        Assert.Equal(1, ended);
        Assert.Equal("Exploration", music.PlaylistName);

        // An alerted AI stays in combat after its only enemy is removed, until the alert is
        // dropped.
        guard.IsAlerted = true;
        guard.OnRegisterEnemy(combat.GetComponent<Character>());
        guard.OnUnregisterEnemy(combat.GetComponent<Character>());
        Assert.True(guard.IsInCombat);
        guard.IsAlerted = false;
        Assert.False(guard.IsInCombat);
    }

    [Fact]
    public void DeathIsRaisedOnceGivesTheKillersXPGoesLimpAndComesBackAtASpawnPointAfterItsDelay()
    {
        PlayerCharacter player = null;
        Character bandit = null;
        Animator animator = null;
        RagdollLimb limb = null;
        Transform spawn = null;
        // The prefab that the resurrection spawns; its clone is named Bandit(Clone).
        var respawned = Host.Prefab("Bandit", go => Add<Character>(go, "m_stats", Stats()));
        Host.Load(() =>
        {
            player = Player(Stats());
            bandit = Fighter<Character>("Bandit", Faction.Bandit, new Vector3(0f, 0f, 3f), 0f, Stats("m_maxHealth", 30));
            Add<DropXP>(bandit.gameObject, "m_amount", 150);
            animator = bandit.gameObject.AddComponent<Animator>();
            var arm = Box("Arm", new Vector3(0.5f, 1f, 3f), Vector3.one * 0.3f, bandit.transform);
            var body = arm.AddComponent<Rigidbody>();
            body.isKinematic = true;
            // The limb starts as an animated part, with a kinematic body and a disabled collider;
            // death is expected to flip both.
            arm.GetComponent<Collider>().enabled = false;
            limb = Add<RagdollLimb>(arm, "m_rigidbody", body, "m_collider", arm.GetComponent<Collider>());
            Add<Ragdoll>(bandit.gameObject, "m_animator", animator, "m_ragdollRoot", body, "m_limbs", new[] { limb },
                "m_hitboxes", new[] { bandit.GetComponentInChildren<CharacterHitbox>() });
            spawn = new GameObject("Spawn").transform;
            spawn.position = new Vector3(10f, 0f, 10f);
            Add<ResurectOnCharacterDeath>(bandit.gameObject, "m_spawnPoints", new[] { spawn }, "m_prefab", respawned, "m_delay", 2f);
        });
        int depleted = 0;
        bandit.HealthDepleted += c => depleted++;
        Host.Step();

        // With 30 health, the first 20 leaves 10 and gives no XP; the second hit kills, and the
        // third lands on a dead bandit.
        bandit.TakeDamage(player, 20);
        Assert.Equal(0, player.Experience);
        bandit.TakeDamage(player, 20);
        bandit.TakeDamage(player, 20);
        Assert.Equal(1, depleted);
        // HealthDepleted fires once, and the DropXP amount of 150 is credited to the killer,
        // enough to reach level 2.
        Assert.Equal(150, player.Experience);
        Assert.Equal(2, player.Level);
        // Going limp means the animator stops, the hitbox collider is off, and the limb becomes a
        // live physics body.
        Assert.False(animator.enabled);
        Assert.False(bandit.GetComponentInChildren<CharacterHitbox>().GetComponent<Collider>().enabled);
        Assert.False(limb.GetComponent<Rigidbody>().isKinematic);
        Assert.True(limb.GetComponent<Collider>().enabled);

        // Nothing happens before the 2 s delay; after it, Unity's == null turns true because the
        // dead bandit has been destroyed.
        Host.Run(1.9f, 0.1f);
        Assert.True(bandit != null);
        Host.Run(0.2f, 0.1f);
        Assert.True(bandit == null);
        // The only other Character is the respawned clone, placed at the single spawn point.
        Character back = Array.Find(UnityEngine.Object.FindObjectsOfType<Character>(), c => c != player);
        Assert.Equal("Bandit(Clone)", back.name);
        Near(spawn.position, back.transform.position);
    }

    [Fact]
    public void TrainingDummyJoinsThePlayersCombatInSightDiesAndComesBackAndTestPickupsRaiseXPAndLevel()
    {
        Factions();
        PlayerCharacter player = null;
        Character dummyCharacter = null;
        Animator animator = null;
        MeshRenderer renderer = null;
        Material normal = Host.NewMaterial("Normal"), combatLook = Host.NewMaterial("Combat");
        SwordStatus sword = null;
        Host.Load(() =>
        {
            Popups();
            // The player starts 20 m away, out of the dummy's sight, and hits for 50.
            player = Player(Stats("m_physicalDamage", new IntRange(50, 50)), new Vector3(0f, 0f, -20f));
            player.gameObject.AddComponent<BoxCollider>();
            // Starting at level 3 fixes the XP band used at the end of the test.
            Add<AssignStartLevelToPlayer>(player.gameObject, "m_startLevel", 3);
            sword = Sword(player);
            dummyCharacter = Fighter<Character>("Dummy", Faction.Bandit, Vector3.zero, 180f, Stats());
            animator = dummyCharacter.gameObject.AddComponent<Animator>();
            renderer = dummyCharacter.gameObject.AddComponent<MeshRenderer>();
            var training = Add<TrainingDummy>(dummyCharacter.gameObject, "m_animator", animator, "m_character", dummyCharacter, "m_renderer", renderer,
                "m_normalMaterial", normal, "m_combatMaterial", combatLook, "m_resurectDelay", 3f);
            var sightArea = Box("Sight", Vector3.zero, Vector3.one * 8f, dummyCharacter.transform);
            var sight = sightArea.AddComponent<TrainingDummySight>();
            Host.AddPersistentListener(sight.m_onSightEnter, training, "OnPlayerInSight");
            Host.AddPersistentListener(sight.m_onSightExit, training, "OnPlayerOutOfSight");
            var pickup = Box("XP", new Vector3(20f, 0f, 0f), Vector3.one);
            pickup.AddComponent<MeshRenderer>();
            pickup.AddComponent<AssignExperienceToPlayer>();
        });
        var combat = player.GetComponent<CombatController>();
        Host.Step();
        Assert.Equal(3, player.Level);
        Assert.False(combat.IsInCombat);

        // Moving close brings the player into the sight box: the dummy becomes the target and
        // switches to the combat material.
        player.transform.position = new Vector3(0f, 0f, -3f);
        sword.transform.position = new Vector3(0f, 1f, -2.5f);
        Host.Step();
        Assert.Same(dummyCharacter, combat.CurrentTarget);
        Assert.Same(combatLook, renderer.sharedMaterial);

        sword.SetAttacker(player);
        Swing(sword, dummyCharacter);
        // Two 50-point swings take the dummy's 100 health to 0.
        Swing(sword, dummyCharacter);
        Assert.Equal(0, dummyCharacter.Health);
        Assert.True(animator.GetBool("Die"));
        // The dead dummy is untagged and out of combat, and the normal material is back.
        Assert.Equal("Untagged", dummyCharacter.tag);
        Assert.False(combat.IsInCombat);
        Assert.Same(normal, renderer.sharedMaterial);

        // After the 3 s resurrect delay the dummy is back at full health, tagged Enemy, and
        // targeted again because the player is still in sight.
        Host.Run(3.1f, 0.1f);
        Assert.Equal(100, dummyCharacter.Health);
        Assert.Equal("Enemy", dummyCharacter.tag);
        Assert.Same(dummyCharacter, combat.CurrentTarget);

        // A level spans 400 to 900 at level 3: the pickup gives a third of it and ten.
        player.transform.position = new Vector3(20f, 0f, 0f);
        Host.Step();
        // 400 + 500 / 3 + 10, with the third taken as 166, gives 576.
        Assert.Equal(400 + 176, player.Experience);
    }

    [Fact]
    public void PlayerAnimatorStatesTakeTheWeaponsProjectileInHandAndHideItWhileTheyLast()
    {
        var arrow = Host.Prefab("Arrow", go => go.AddComponent<PooledProjectile>());
        PlayerController controller = null;
        Animator animator = null;
        Transform hand = null;
        Host.Load(() =>
        {
            PlayerCharacter player = Player(Stats());
            hand = new GameObject("Hand").transform;
            hand.SetParent(player.transform, false);
            controller = player.GetComponent<PlayerController>();
            Host.Set(controller, "m_projectile", Add<CombatProjectile>(player.gameObject, "m_projectileTemplate", arrow));
            Host.Set(controller, "m_projectileSocket", hand);
            animator = player.gameObject.AddComponent<Animator>();
            Host.AddState(animator, "Idle");
            // Draw's state behaviour puts a projectile in the socket on entry; Dodge's behaviour
            // hides it while that state lasts.
            Host.AddState(animator, "Draw", 1f, false, null, ScriptableObject.CreateInstance<InstantiateProjectileOnStateEnter>());
            Host.AddState(animator, "Dodge", 1f, false, null, ScriptableObject.CreateInstance<TogglePlayerProjectileOnState>());
        });
        Host.Play(animator, "Draw");
        Host.Step();
        Assert.True(controller.IsProjectileVisible);
        // The projectile instance is parented to the hand socket.
        Assert.Same(hand, hand.GetComponentInChildren<PooledProjectile>().transform.parent);
        Host.Play(animator, "Dodge");
        Host.Step();
        Assert.False(controller.IsProjectileVisible);
        Host.Play(animator, "Idle");
        Host.Step();
        // Leaving Dodge shows the projectile again.
        Assert.True(controller.IsProjectileVisible);
    }
}
