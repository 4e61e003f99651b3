/*
 * Tests of combat skills, buffs, statuses, player classes, experience and the skill manager, run
 * on the Host test harness, which steps frames and reads or writes private fields by name. Most
 * tests call Scene to load one player facing one bandit training dummy, together with a faction
 * table, a skill database and class skill slots filled from the given ranks. Use and UseAndSwing
 * then fire a skill through MobileInputAdapter, play its animation out and return the bandit's
 * health loss. The tests compare that loss with each rank's numbers. m_build lets a test add
 * components while that scene is still being loaded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Beldavik.Skills;
using Beldavik.Skills.Mage;
using Beldavik.Skills.Ranger;
using Beldavik.Skills.Warrior;
using Beldavik.Saving;
using Beldavik.Tests;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SkillTests : SceneTest
{
    /// <summary>
    /// Enemy hitboxes go on layer 9, so skill masks built from Hitboxes (1 &lt;&lt; 9 = 512) pick
    /// up the bandit. The player's hitbox stays on the default layer and is not picked up.
    /// </summary>
    const int HITBOX_LAYER = 9;
    static readonly LayerMask Hitboxes = 1 << HITBOX_LAYER;

    /// <summary>The main camera's shakes, as CameraShake gets them.</summary>
    class Shakes : MonoBehaviour
    {
        /// <summary>
        /// Records each shake profile name in the order it arrives; the tests count or look up
        /// names such as GroundShake and SwordShake.
        /// </summary>
        public List<string> names = new List<string>();
        void OnCameraShake(string profile) { names.Add(profile); }
    }

    PlayerController m_player;
    PlayerCharacter m_character;
    PlayerClassManager m_classes;
    /// <summary>
    /// Scene fills this in skill-ID order, so m_skills[i] is the skill with ID i.
    /// </summary>
    List<Skill> m_skills = new List<Skill>();
    Character m_enemy;
    Animator m_enemyAnimator;
    SwordStatus m_sword;
    ShieldStatus m_shield;
    Shakes m_shakes;
    /// <summary>
    /// An optional hook run at the end of Scene's load callback, after the bandit exists. It lets a
    /// test add components to the bandit or the scene before skills are equipped.
    /// </summary>
    Action m_build;

    public SkillTests() { Host.ThrowExceptions = true; }

    public override void Dispose() { Host.ThrowExceptions = false; base.Dispose(); }

    static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        var c = go.AddComponent<T>();
        Set(c, fields);
        return c;
    }

    static T Set<T>(T target, params object[] fields)
    {
        // fields alternates a private field name and its value, so it needs an even length. Pairs
        // are written in order, so a later pair for the same name wins; Stats relies on this to
        // override its defaults.
        for (int i = 0; i < fields.Length; i += 2) Host.Set(target, (string)fields[i], fields[i + 1]);
        return target;
    }

    /// <summary>
    /// Creates a rank instance asset of the given skill type with its tuning fields set, ready to
    /// be wrapped in a Skill.Rank.
    /// </summary>
    static T Rank<T>(params object[] fields) where T : SkillInstance { return Set(ScriptableObject.CreateInstance<T>(), fields); }

    /// <summary>100 health and energy, 10 physical damage, no resistance to statuses, the given fields.</summary>
    static CharacterStats Stats(params object[] fields)
    {
        var stats = new CharacterStats();
        // Reset runs before the fixed values are written, so those values, and then the caller's
        // fields, override whatever it sets. The bandit passes m_maxHealth 1000 and
        // m_blockReduction 100 this way.
        stats.Reset();
        Set(stats, "m_maxHealth", 100, "m_maxEnergy", 100, "m_physicalDamage", new IntRange(10, 10), "m_magicalDamage", new IntRange(0, 0),
            "m_stunResistance", -1, "m_iceResistance", -1, "m_fireResistance", -1, "m_poisonResistance", -1);
        return Set(stats, fields);
    }

    /// <summary>The faction table: the player and the bandits are enemies.</summary>
    static void Factions()
    {
        var settings = ScriptableObject.CreateInstance<FactionSettings>();
        // Mask is a nonpublic nested type, so it is found and created through reflection.
        Type maskType = typeof(FactionSettings).GetNestedType("Mask", BindingFlags.NonPublic);
        foreach (string table in new[] { "m_conflictMasks", "m_allianceMasks", "m_neutralityMasks" })
        {
            // Each of the three tables gets 13 masks of 13 flags, all false, so no faction
            // relation exists except the one set below.
            Array masks = Array.CreateInstance(maskType, 13);
            for (int i = 0; i < 13; i++) masks.SetValue(Set(Activator.CreateInstance(maskType), "data", new bool[13]), i);
            Host.Set(settings, table, masks);
        }
        Array conflicts = Host.Get<Array>(settings, "m_conflictMasks");
        // The flags array is a reference, so writing into the array read back changes the table
        // itself. The conflict is set both ways: player against bandit and bandit against player.
        Host.Get<bool[]>(conflicts.GetValue(FactionUtils.GetFactionIndex(Faction.Player)), "data")[FactionUtils.GetFactionIndex(Faction.Bandit)] = true;
        Host.Get<bool[]>(conflicts.GetValue(FactionUtils.GetFactionIndex(Faction.Bandit)), "data")[FactionUtils.GetFactionIndex(Faction.Player)] = true;
        // Registered under the resource path the game loads faction settings from, so lookups
        // during the test find this table.
        Host.RegisterResource(RPGUtils.FACTION_SETTINGS_PATH, settings);
    }

    /// <summary>A visual effect's prefab; its particles may carry a trigger volume with a helper.</summary>
    static GameObject Effect(string name, float duration = 0.5f, Action<GameObject> particles = null)
    {
        // Makes two prefabs: a particle template whose pooled effect lasts duration seconds, and
        // the visual effect that spawns it. particles can add more to the template, such as a
        // collision volume.
        var template = Host.Prefab(name + "Particles", go =>
        {
            go.AddComponent<ParticleSystem>();
            Add<PooledParticleEffect>(go, "m_duration", duration);
            if (particles != null) particles(go);
        });
        return Host.Prefab(name, go => Add<CombatVisualEffect>(go, "m_particleEffectTemplate", template));
    }

    /// <summary>A trigger volume from the effect's point to 4 m ahead, with the helper that reports what it covers.</summary>
    static void Volume<T>(GameObject go) where T : Component
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(4f, 2f, 8f);
        // As a trigger, the volume overlaps the bandit's hitbox without a physical collision.
        box.isTrigger = true;
        go.AddComponent<T>();
    }

    /// <summary>A skill's projectile prefab: a holder whose pool makes the projectiles built here.</summary>
    static GameObject Projectile(string name, float lifespan, Action<GameObject, PooledProjectile> build)
    {
        // The build callback gets both the template and its PooledProjectile, so a controller can
        // be wired to expire the pooled shot.
        var template = Host.Prefab(name + "Shot", go => build(go, Add<PooledProjectile>(go, "m_lifespan", lifespan)));
        return Host.Prefab(name, go => Add<CombatProjectile>(go, "m_projectileTemplate", template));
    }

    /// <summary>
    /// A 0.1 m trigger sphere, so a shot only meets what lies on its path.
    /// </summary>
    static void Small(GameObject go)
    {
        var sphere = go.AddComponent<SphereCollider>();
        sphere.radius = 0.1f;
        sphere.isTrigger = true;
    }

    /// <summary>A flying trigger that expires on what it meets.</summary>
    static GameObject Flying(string name, Vector3 direction, Action<GameObject> extra = null)
    {
        // At 20 m/s for a 1 s lifespan a shot can cover 20 m, well past the bandit 3 m away.
        return Projectile(name, 1f, (go, pooled) =>
        {
            Small(go);
            var controller = Add<SkillProjectileController>(go, "m_direction", direction, "m_speed", 20f);
            // A persistent listener, like one set in the editor, makes each collision call the
            // pooled projectile's Expire, so the shot ends on the first thing it meets.
            Host.AddPersistentListener(Host.Get<UnityEvent>(controller, "m_onCollided"), pooled, "Expire");
            if (extra != null) extra(go);
        });
    }

    /// <summary>
    /// A bullet that looks for layer-9 hitboxes within 10 m at a 0.3 m radius and spawns a Flash
    /// effect where it hits. penetrate is set only for Incinerate.
    /// </summary>
    static GameObject Bullet(bool penetrate = false)
    {
        return Projectile("Bullet", 0.2f, (go, pooled) => Add<SkillBulletController>(go, "m_collisionMask", Hitboxes, "m_range", 10f,
            "m_collisionRadius", 0.3f, "m_penetrate", penetrate, "m_spawnHitEffectPrefab", Effect("Flash")));
    }

    static GameObject Arrow()
    {
        // An arrow flying forward at 20 m/s, carrying the ProjectileStatus that the ice and poison
        // shots below use.
        return Projectile("Arrow", 1f, (go, pooled) =>
        {
            Small(go);
            Add<ArrowController>(go, "m_direction", Vector3.forward, "m_speed", 20f);
            go.AddComponent<ProjectileStatus>();
        });
    }

    /// <summary>A class with its stats and its model under the player.</summary>
    static PlayerClass Class(PlayerClassType type, Transform player, params object[] stats)
    {
        // The model is parented without keeping its world position, so it sits at the player's
        // origin; the class test checks that only the current class's model is active.
        var playerClass = Set(new PlayerClass(), "m_type", type, "m_stats", Stats(stats));
        playerClass.model = new GameObject(type + "Model");
        playerClass.model.transform.SetParent(player, false);
        return playerClass;
    }

    /// <summary>
    /// The player playing the class, with the ranks as its skills in its slots (skill i has ID i, costs 10 energy
    /// and cools down for a second), holding a sword and a shield; its animator's skill state starts and ends the
    /// skill and raises the shot at 0.3 and the execute step at 0.5 of its second. A bandit dummy stands 3 m ahead.
    /// </summary>
    void Scene(PlayerClassType type, params SkillInstance[] ranks)
    {
        // Factions are registered first, so the table is in place before any character loads.
        Factions();
        var asset = ScriptableObject.CreateInstance<SkillDatabaseAsset>();
        asset.warriorSkills = new List<Skill>();
        asset.rangerSkills = new List<Skill>();
        asset.mageSkills = new List<Skill>();
        for (int i = 0; i < ranks.Length; i++)
        {
            // Every skill starts unlocked with a single rank, costs 10 energy, cools down for 1 s
            // and fires the animator's Skill trigger.
            m_skills.Add(Set(ScriptableObject.CreateInstance<Skill>(), "m_id", i, "m_startUnlocked", true, "m_energyCost", 10, "m_cooldownTime", 1f,
                "m_animationTrigger", "Skill", "m_ranks", new List<Skill.Rank> { new Skill.Rank { instance = ranks[i] } }));
        }
        (type == PlayerClassType.Warrior ? asset.warriorSkills : type == PlayerClassType.Ranger ? asset.rangerSkills : asset.mageSkills).AddRange(m_skills);

        Host.Load(() =>
        {
            // A damage popup manager with a Text-based popup prefab, so that hits showing popups
            // have one to make.
            var popup = Host.Prefab("Popup", go => Add<DamagePopup>(go, "m_text", go.AddComponent<UnityEngine.UI.Text>()));
            Add<DamagePopupManager>(new GameObject("Popups"), "m_damagePopupPrefab", popup);
            // The MainCamera tag marks this as the main camera; Shakes on it records the profiles
            // sent to it.
            m_shakes = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Shakes>();
            m_shakes.gameObject.AddComponent<Camera>();

            var player = new GameObject("Player") { tag = "Player" };
            var animator = player.AddComponent<Animator>();
            var messages = Set(ScriptableObject.CreateInstance<SendMessageOnState>(), "m_onEnterMessage", "OnSkillAnimationStart", "m_onExitMessage", "OnSkillAnimationEnd");
            Host.AddState(animator, "Idle");
            Host.AddState(animator, "Skill", 1f, false, null, messages);
            Host.AddAnimationEvent(animator, "Skill", 0.3f, "OnFireProjectile");
            Host.AddAnimationEvent(animator, "Skill", 0.5f, "OnSkillExecute");
            Host.AddTransition(animator, null, "Skill", trigger: "Skill");
            Host.AddTransition(animator, "Skill", "Idle", onExit: true);
            var socket = new GameObject("Hand").transform;
            socket.SetParent(player.transform, false);
            socket.localPosition = new Vector3(0f, 1f, 0.5f);
            m_player = Add<PlayerController>(player, "m_projectileSocket", socket);
            // Sword and shield are box colliders to the player's right and left at 1 m height.
            // Swing moves them into the bandit to land hits.
            m_sword = Box("Sword", new Vector3(0.5f, 1f, 0.5f), new Vector3(0.1f, 0.1f, 1f), player.transform).AddComponent<SwordStatus>();
            Host.Set(m_sword, "m_trail", new GameObject("Trail"));
            m_shield = Box("Shield", new Vector3(-0.5f, 1f, 0.5f), new Vector3(0.5f, 0.5f, 0.1f), player.transform).AddComponent<ShieldStatus>();
            PlayerClass warrior = Class(PlayerClassType.Warrior, player.transform);
            warrior.weaponModels.Add(m_sword.gameObject);
            warrior.shieldModel = m_shield.gameObject;
            // The ranger's stats override maximum health to 80, which the class test checks when
            // switching to it.
            m_classes = Add<PlayerClassManager>(player, "m_warrior", warrior, "m_ranger", Class(PlayerClassType.Ranger, player.transform, "m_maxHealth", 80),
                "m_mage", Class(PlayerClassType.Mage, player.transform));
            m_character = Add<PlayerCharacter>(player, "m_faction", Faction.Player);
            player.AddComponent<PlayerCombatController>();
            // The player's hitbox stays on the default layer, so masks built from Hitboxes don't
            // include it.
            Add<CharacterHitbox>(Box("Hitbox", Vector3.up, new Vector3(1f, 2f, 1f), player.transform), "m_root", player);

            var enemy = new GameObject("Bandit") { tag = "Enemy" };
            // The bandit stands 3 m ahead along z, turned to face the player.
            enemy.transform.position = new Vector3(0f, 0f, 3f);
            enemy.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            // 1000 health keeps the bandit alive through a whole test's hits. m_blockReduction 100
            // is there for the execute check, where the bandit blocks.
            m_enemy = Add<Character>(enemy, "m_stats", Stats("m_maxHealth", 1000, "m_blockReduction", 100), "m_faction", Faction.Bandit);
            var hitbox = Box("Hitbox", new Vector3(0f, 1f, 3f), new Vector3(1f, 2f, 1f), enemy.transform);
            hitbox.layer = HITBOX_LAYER;
            Add<CharacterHitbox>(hitbox, "m_root", enemy);
            m_enemyAnimator = enemy.AddComponent<Animator>();
            // A 100 s resurrect delay keeps a killed dummy dead for the rest of the test.
            Add<TrainingDummy>(enemy, "m_animator", m_enemyAnimator, "m_character", m_enemy, "m_renderer", enemy.AddComponent<MeshRenderer>(), "m_resurectDelay", 100f);

            Add<SkillDatabase>(new GameObject("SkillDatabase"), "m_databaseAsset", asset);
            if (m_build != null) m_build();
        });
        // The sword is given the player's character as its attacker for the hits it lands.
        m_sword.SetAttacker(m_character);
        // As SkillManager equips them; a class other than the warrior is bought first.
        m_classes.InitializeSkills(ranks.Length);
        if (type != PlayerClassType.Warrior)
        {
            m_classes.UnlockPlayerClass(type);
            m_classes.ChangeClass(type);
        }
        // InitializeSkills is given the rank count first. List.CopyTo throws if the slot array is
        // shorter than m_skills.
        m_skills.CopyTo(m_classes.CurrentClass.skills);
    }

    /// <summary>Uses the skill through the touch controls and plays its animation out; gives the damage the bandit took.</summary>
    int Use(int id, float seconds = 2f)
    {
        // Health is read before and after the skill; a negative result would mean the bandit
        // gained health.
        int health = m_enemy.Health;
        MobileInputAdapter.UseSkill(id);
        // The default 2 s covers the 1 s Skill animation and its return to Idle, so the next skill
        // isn't refused because another is still playing.
        Host.Run(seconds);
        return health - m_enemy.Health;
    }

    /// <summary>Moves the weapon through the bandit and back, its collision window open.</summary>
    void Swing(Component weapon)
    {
        Vector3 rest = weapon.transform.position;
        // The collision window is always opened and closed on the sword. The moved weapon spends
        // one step 1 m above the bandit's origin and is then put back.
        m_sword.OnEnableCollision();
        weapon.transform.position = m_enemy.transform.position + Vector3.up;
        Host.Step();
        m_sword.OnDisableCollision();
        weapon.transform.position = rest;
        Host.Step();
    }

    /// <summary>Uses the skill and swings the weapon once its animation has started; gives the damage the bandit took.</summary>
    int UseAndSwing(int id, Component weapon)
    {
        int health = m_enemy.Health;
        MobileInputAdapter.UseSkill(id);
        // 0.2 s is after the Skill state has begun but before its 0.3 s event, so the swing lands
        // while the skill is in progress. The remaining 1.8 s make up the same 2 s that Use runs.
        Host.Run(0.2f);
        Swing(weapon);
        Host.Run(1.8f);
        return health - m_enemy.Health;
    }

    [Fact]
    public void WarriorSkillsSwingHitAndStunAsTheirRanksSay()
    {
        Scene(PlayerClassType.Warrior,
            Rank<GroundBreaker>("m_damage", 40, "m_knockDownDuration", 10f, "m_groundImpactEffectPrefab", Effect("Impact", 0.5f, Volume<GroundBreakerCollisionHelper>)),
            Rank<HeavySmash>("m_damageMultiplier", 100, "m_stunDuration", 10f, "m_chanceToStun", 100, "m_stunRadius", 5f, "m_enemyMask", Hitboxes),
            Rank<Slasher>("m_damageMultiplier", 50),
            Rank<Spinner>("m_damage", 30),
            Rank<Shieldbash>("m_damage", 25),
            Rank<LifeAndDeath>("m_lifeRestore", 10, "m_duration", 5f),
            Rank<Execute>("m_healthForSuccessfulAttemp", 0.5f, "m_damageMultiplierIfAttempFails", 100),
            Rank<Execute>("m_healthForSuccessfulAttemp", 0.5f));
        GameObject trail = Host.Get<GameObject>(m_sword, "m_trail");

        // The ground breaker's impact hurts and knocks down whom it covers.
        Assert.Equal(40, Use(0));
        Assert.True(m_enemyAnimator.GetBool("KnockDown"));
        Assert.Equal(new[] { "GroundShake" }, m_shakes.names.ToArray());

        // Heavy smash doubles the swings of its animation, with the trail shown, and stuns at its execute step.
        MobileInputAdapter.UseSkill(1);
        Host.Run(0.2f);
        Assert.True(trail.activeSelf);
        int health = m_enemy.Health;
        Swing(m_sword);
        // The sword's base 10 physical damage, doubled by m_damageMultiplier 100, gives 20.
        Assert.Equal(20, health - m_enemy.Health);
        Host.Run(1.8f);
        // The stun lands at the 0.5 s execute step, and the trail is hidden again once the skill
        // ends.
        Assert.True(m_enemyAnimator.GetBool("IsStunned"));
        Assert.False(trail.activeSelf);
        Swing(m_sword);
        // After the skill the same swing is back to the base 10.
        Assert.Equal(10, health - 20 - m_enemy.Health);

        // Slasher adds half and shakes the camera at each hit; spinner and shield bash deal their own damage.
        Assert.Equal(15, UseAndSwing(2, m_sword));
        Assert.Equal(30, UseAndSwing(3, m_sword));
        Assert.Equal(25, UseAndSwing(4, m_shield));
        // GroundShake was recorded earlier, so only the SwordShake entries are counted here.
        Assert.Equal(2, m_shakes.names.FindAll(n => n == "SwordShake").Count);

        // Life and death heals the warrior by a tenth of its health at each hit while it lasts.
        Use(5);
        Assert.Equal(10, m_classes.Warrior.GetBuff<LifeAndDeathBuff>().LifeOnHit);
        m_character.TakeDamage(m_enemy, 50);
        Swing(m_sword);
        // The player falls to 50 of its 100, and one swing while the buff lasts gives 10 back: 50
        // + 10 = 60.
        Assert.Equal(60, m_character.Health);

        // Execute doubles an unblockable hit on a healthy enemy and kills one at half health or less.
        m_enemy.IsBlocking = true;
        // The bandit blocks with m_blockReduction 100, yet execute's doubled hit lands in full: 10
        // × 2 = 20.
        Assert.Equal(20, UseAndSwing(6, m_sword));
        // This brings the bandit to 500, half of its 1000 maximum and so within
        // m_healthForSuccessfulAttemp 0.5, and rank 7's swing then kills it.
        m_enemy.TakeDamage(null, m_enemy.Health - 500);
        UseAndSwing(7, m_sword);
        Assert.Equal(0, m_enemy.Health);
    }

    [Fact]
    public void RangerSkillsShootSlowStunFreezePoisonAndRainArrowsAsTheirRanksSay()
    {
        Scene(PlayerClassType.Ranger,
            Rank<Blast>("m_damage", 30, "m_slowDownDuration", 10f, "m_slowDownPercentage", 50, "m_chanceToSlowDown", 100, "m_areaOfEffect", 2f,
                "m_areaOfEffectMask", Hitboxes, "m_attackPrefab", Bullet()),
            Rank<PrecisionShot>("m_damage", 30, "m_stunDuration", 10f, "m_chanceToStun", 100, "m_attackPrefab", Bullet()),
            Rank<Shackle>("m_damage", 30, "m_stunDuration", 10f, "m_chanceToStun", 100, "m_attackPrefab", Flying("Shackle", Vector3.forward)),
            Rank<IceShot>("m_damageMultiplier", 100, "m_freezeDuration", 10f, "m_chanceToFreeze", 100, "m_areaOfEffect", 2f, "m_areaOfEffectMask", Hitboxes,
                "m_attackPrefab", Arrow(), "m_iceMaterial", Host.NewMaterial("Ice")),
            Rank<DeadlyShot>("m_damage", 30, "m_attackPrefab", Flying("Deadly", Vector3.forward, go => go.AddComponent<DeadlyShotProjectile>())),
            Rank<FireShot>("m_damage", 30, "m_attackPrefab", Flying("Fire", Vector3.forward)),
            Rank<Incinerate>("m_damage", 30, "m_attackPrefab", Bullet(true)),
            Rank<PoisonShot>("m_damageMultiplier", 100, "m_poisonDuration", 1f, "m_chanceToPoison", 100, "m_poisonDamagePerSecond", 5, "m_attackPrefab", Arrow()),
            Rank<RainOfArrows>("m_damage", 30, "m_spellDuration", 0.1f, "m_arrowSpawnHeight", 3f, "m_arrowSpawnInterval", 1f,
                "m_arrowPrefab", Projectile("Rain", 0.3f, (go, pooled) => Add<RainOfArrowsProjectile>(go, "m_raycastOrigin", go.transform,
                    "m_raycastLength", 5f, "m_collisionRadius", 0.2f, "m_collisionMask", Hitboxes))),
            Rank<Brave>("m_attackPowerBonus", 5, "m_duration", 3f));

        // Blast slows, the precision shot's stun ends the slow, the shackle stuns again and the ice shot's freeze,
        // on a doubled arrow, ends the stun.
        Assert.Equal(30, Use(0));
        // The slow's 50 % halves the bandit's animator speed. The blast also makes the bandit the
        // combat controller's current target.
        Assert.Equal(0.5f, m_enemyAnimator.speed);
        Assert.Same(m_enemy, m_character.GetComponent<CombatController>().CurrentTarget);
        Assert.Equal(30, Use(1));
        Assert.True(m_enemyAnimator.GetBool("IsStunned"));
        // The stun ends the slow, so the speed is back to 1.
        Assert.Equal(1f, m_enemyAnimator.speed);
        Assert.Equal(30, Use(2));
        Assert.True(m_enemy.GetComponent<StunStatus>().IsActive);
        // The ice shot's arrow carries the base 10 doubled by m_damageMultiplier 100, giving 20.
        // The freeze stops the animator and ends the stun.
        Assert.Equal(20, Use(3));
        Assert.True(m_enemy.GetComponent<FreezeStatus>().IsActive);
        Assert.False(m_enemyAnimator.GetBool("IsStunned"));
        Assert.Equal(0f, m_enemyAnimator.speed);
        // The multiplier is not kept: the ranger's damage multiplier is back to 1 afterwards.
        Assert.Equal(1f, m_classes.Ranger.Stats.DamageMultiplier);

        // Their own damage; the poisoned arrow doubles and its poison hurts at once; one arrow rains on the target.
        Assert.Equal(30, Use(4));
        Assert.Equal(30, Use(5));
        Assert.Equal(30, Use(6));
        // 10 doubled to 20, plus one 5-point poison tick at once, gives 25.
        Assert.Equal(25, Use(7));
        Assert.Equal(30, Use(8));
        // After the rain the ranger's override projectile is null again.
        Assert.Null(m_classes.Ranger.overrideProjectile);

        // Brave raises the ranger's attack power while it lasts.
        Use(9);
        // Use ran 2 s of Brave's 3 s, so the bonus still holds; 2 s more takes it past its end.
        Assert.Equal(5, m_classes.Ranger.Stats.AttackPower);
        Host.Run(2f);
        Assert.Equal(0, m_classes.Ranger.Stats.AttackPower);
    }

    [Fact]
    public void MageSkillsBurnFreezeKnockDownHealAndBuffAsTheirRanksSay()
    {
        // Lightning strikes are trigger spheres that LightningStrikeProjectile reads through
        // m_collider.
        var lightning = Projectile("Lightning", 0.3f, (go, pooled) =>
        {
            var sphere = go.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            Add<LightningStrikeProjectile>(go, "m_collider", sphere);
        });
        Scene(PlayerClassType.Mage,
            Rank<BurnDown>("m_damage", 30, "m_burnDamagePerSecond", 5, "m_burnDuration", 1f, "m_chanceToBurn", 100, "m_attackPrefab", Flying("BurnDown", Vector3.forward)),
            Rank<DeepBurn>("m_damage", 5, "m_burnDuration", 1f, "m_chanceToBurn", 100),
            Rank<Fireball>("m_damage", 30, "m_attackPrefab", Flying("Fireball", Vector3.forward)),
            Rank<HealingSpell>("m_healthRestore", 20, "m_energyRestore", 20),
            Rank<Shockwave>("m_damage", 30, "m_knockDownDuration", 10f, "m_areaOfEffect", 5f, "m_areaOfEffectMask", Hitboxes),
            Rank<IceShatterer>("m_damage", 30, "m_freezeDuration", 10f, "m_chanceToFreeze", 100, "m_iceMaterial", Host.NewMaterial("Ice"),
                "m_iceEffectPrefab", Effect("IceShards", 0.5f, Volume<IceShattererCollisionHelper>)),
            Rank<LightningStrike>("m_damage", 30, "m_spellDuration", 0.1f, "m_lightningSpawnInterval", 1f, "m_lightningPrefab", lightning),
            Rank<SkyOnFire>("m_damage", 30, "m_burnDamagePerSecond", 5, "m_burnDuration", 1f, "m_chanceToBurn", 100, "m_spellDuration", 0.1f,
                "m_meteorSpawnHeight", 3f, "m_meteorSpawnInterval", 1f, "m_meteorPrefab", Flying("Meteor", Vector3.down)),
            Rank<Storm>("m_damagePerSecond", 10, "m_stormDuration", 1.5f, "m_areaOfEffect", 3f, "m_areaOfEffectMask", Hitboxes, "m_stormEffectPrefab", Effect("Storm", 0f)),
            Rank<Faith>("m_spellPowerBonus", 5, "m_duration", 10f),
            Rank<Protection>("m_magicResistanceBonus", 5, "m_duration", 3f));

        // Burn down's fireball burns at once; deep burn burns the target for a twentieth of its health.
        Assert.Equal(35, Use(0));
        Assert.Equal(50, Use(1));
        Assert.Equal(30, Use(2));

        // The healing spell gives back health and energy.
        m_character.TakeDamage(m_enemy, 50);
        // The healing spell hurts nothing, so the bandit loses 0.
        Assert.Equal(0, Use(3));
        // Health is 100 − 50 + 20 = 70. Four casts at 10 energy each leave 60 of 100, and the
        // spell's 20 makes 80.
        Assert.Equal(70, m_character.Health);
        Assert.Equal(80, m_character.Energy);

        // The shockwave knocks down, the shards freeze; lightning, meteors and the storm's two seconds strike.
        Assert.Equal(30, Use(4));
        Assert.True(m_enemyAnimator.GetBool("KnockDown"));
        Assert.Equal(30, Use(5));
        Assert.Equal(0f, m_enemyAnimator.speed);
        Assert.Equal(30, Use(6));
        // Sky on fire's meteor deals 30 plus a 5-point burn at once, 35.
        Assert.Equal(35, Use(7));
        Assert.Equal(20, Use(8));
        Assert.Contains("StormSkillShake", m_shakes.names);

        // Faith and protection raise the mage's spell power and magic resistance.
        Use(9);
        Use(10);
        Assert.Equal(5, m_classes.Mage.Stats.SpellPower);
        Assert.Equal(5, m_classes.Mage.Stats.MagicResistance);
        // Stats are per class, so the mage's buffs leave the warrior's spell power at 0.
        Assert.Equal(0, m_classes.Warrior.Stats.SpellPower);
    }

    static bool Playing(string effect)
    {
        // Matches by substring, so instances whose names carry suffixes still count; only systems
        // that are playing now are counted.
        return Array.Exists(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.isPlaying && p.name.Contains(effect));
    }

    [Fact]
    public void ABuffFromASkillOrAnItemHoldsForItsDurationARecastRefreshesTheOneBuffAndASavedBuffKeepsItsKindAndValues()
    {
        // Two separate courage skills, so the second is not held back by the first's cooldown.
        Scene(PlayerClassType.Warrior,
            Rank<Courage>("m_attackPowerBonus", 5, "m_duration", 3f),
            Rank<Courage>("m_attackPowerBonus", 5, "m_duration", 3f),
            Rank<Defence>("m_armorBonus", 4, "m_duration", 1f));
        PlayerClass warrior = m_classes.Warrior;

        // The second courage, cast before the first has run out, starts the one buff's time again.
        Use(0);
        CourageBuff courage = warrior.GetBuff<CourageBuff>();
        Assert.Equal(5, warrior.Stats.AttackPower);
        Use(1);
        // Recasting returns the same buff object. Its bonus is not stacked; only its time starts
        // over.
        Assert.Same(courage, warrior.GetBuff<CourageBuff>());
        Assert.Equal(5, warrior.Stats.AttackPower);
        Assert.InRange(courage.Progress, 0.4f, 0.6f);
        Host.Run(2f);
        Assert.Equal(0, warrior.Stats.AttackPower);
        Assert.Null(warrior.GetBuff<CourageBuff>());

        // Defence, and a potion's power buff, each for their time.
        MobileInputAdapter.UseSkill(2);
        Host.Run(1f);
        var potion = new PowerBuff(new UsableItem(), 1f) { AttackPower = 3, Armor = 2 };
        m_character.AddBuff(potion);
        // The potion's buff stacks with Defence: 4 + 2 = 6 armor. Its 3 attack power is the only
        // attack bonus left.
        Assert.Equal(6, warrior.Stats.Armor);
        Assert.Equal(3, warrior.Stats.AttackPower);
        // 1.1 s is past the end of both the potion's 1 s and Defence's 1 s.
        Host.Run(1.1f);
        Assert.Equal(0, warrior.Stats.Armor + warrior.Stats.AttackPower);

        // A buff marked to be saved is written with its kind and values, as the class's save data holds it.
        Assert.True(courage.CanBeSaved);
        // DeepClone through the base Buff type goes through ProtoBuf and must come back as a
        // CourageBuff, so the serialized data keeps the subtype.
        var saved = Assert.IsType<CourageBuff>(ProtoBuf.Serializer.DeepClone<Buff>(courage));
        Assert.Equal(5, saved.AttackPower);
        Assert.Equal(3f, saved.Duration);
        Assert.True(saved.CanBeSaved);
    }

    [Fact]
    public void StatusesUseTheVictimsOwnEffectsHurtStopSlowAndThrowEndOnTimeOrDeathAndExcludeEachOther()
    {
        SkinnedMeshRenderer skin = null;
        RAIN.Core.AIRig rig = null;
        // This runs inside Scene's load, after m_enemy is set. It adds the bandit's own stun
        // effect, an AI rig, and a body with a Skin material for the freeze to swap.
        m_build = () =>
        {
            Add<OverrideSkillEffects>(m_enemy.gameObject, "m_heavySmashStunEffectPrefab", Effect("BanditStun"));
            rig = m_enemy.gameObject.AddComponent<RAIN.Core.AIRig>();
            skin = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
            skin.transform.SetParent(m_enemy.transform, false);
            skin.sharedMaterials = new[] { Host.NewMaterial("Skin") };
        };
        Scene(PlayerClassType.Warrior, Rank<HeavySmash>("m_stunDuration", 1f, "m_chanceToStun", 100, "m_stunRadius", 5f, "m_enemyMask", Hitboxes,
            "m_fallbackStunEffectPrefab", Effect("FallbackStun")));
        Vector3 from = m_character.transform.position;

        // The heavy smash's stun shows the bandit's own effect; no slow while stunned; the stun ends on time.
        MobileInputAdapter.UseSkill(0);
        // 0.7 s is past the 0.5 s execute step, so the stun and its effect have started.
        Host.Run(0.7f);
        Assert.True(Playing("BanditStun"));
        Assert.False(Playing("FallbackStun"));
        SlowDownStatus slow = m_enemy.GetOrAddComponent<SlowDownStatus>();
        // A slow on a stunned bandit is refused and does not become active.
        slow.OnApplyEffect(m_character, 5f, 50);
        Assert.False(slow.IsActive);
        // At 2 s the 1 s stun, begun near 0.5 s, is over.
        Host.Run(1.3f);
        StunStatus stun = m_enemy.GetComponent<StunStatus>();
        Assert.False(stun.IsActive);
        Assert.False(m_enemyAnimator.GetBool("IsStunned"));

        // A freeze ends the slow, stops the animator and the AI, turns the body to ice, refuses a stun and a
        // knock-down, and gives everything back on time.
        slow.OnApplyEffect(m_character, 5f, 50);
        Assert.Equal(0.5f, m_enemyAnimator.speed);
        Material ice = Host.NewMaterial("Ice");
        m_enemy.GetOrAddComponent<FreezeStatus>().OnApplyEffect(ice, 1f);
        Assert.False(slow.IsActive);
        Assert.Equal(0f, m_enemyAnimator.speed);
        Assert.False(rig.enabled);
        // The freeze put the given ice material into the body's first slot.
        Assert.Same(ice, skin.sharedMaterials[0]);
        KnockDownStatus knockDown = m_enemy.GetOrAddComponent<KnockDownStatus>();
        stun.OnApplyEffect(m_character, null, 5f);
        knockDown.OnApplyEffect(m_character, 5f, from);
        Assert.False(stun.IsActive || knockDown.IsActive);
        // The 1 s freeze is over by now, and the speed, the AI rig and the Skin material are back.
        Host.Run(1.2f);
        Assert.Equal(1f, m_enemyAnimator.speed);
        Assert.True(rig.enabled);
        Assert.Equal("Skin", skin.sharedMaterials[0].name);

        // A stun holds a knock-down past its time; death ends both.
        knockDown.OnApplyEffect(m_character, 0.5f, from);
        Assert.True(m_enemyAnimator.GetBool("KnockDown"));
        stun.OnApplyEffect(m_character, null, 5f);
        Host.Run(1f);
        Assert.True(knockDown.IsActive);
        // Killing the bandit ends both at once.
        m_enemy.TakeDamage(null, m_enemy.Health);
        Assert.False(stun.IsActive || knockDown.IsActive);

        // Burning hurts every second for its time, less the fire resistance; poison until death.
        m_enemy.Heal(1000);
        Host.Set(m_enemy.Stats, "m_fireResistance", 50);
        BurnStatus burn = m_enemy.GetOrAddComponent<BurnStatus>();
        burn.OnApplyEffect(m_enemy, m_character, 10, 2.5f, null);
        // Over 2.5 s the burn deals three ticks of 10, each halved by fire resistance 50: 1000 −
        // 15 = 985. 3.2 s is past the burn's end.
        Host.Run(3.2f);
        Assert.False(burn.IsActive);
        Assert.Equal(985, m_enemy.Health);
        // This leaves 12 health, which the 10-point poison takes to 0 within 1.2 s. The bandit's
        // death ends the poison even though 5 s were given.
        m_enemy.TakeDamage(null, 973);
        PoisonStatus poison = m_enemy.GetOrAddComponent<PoisonStatus>();
        poison.OnApplyEffect(m_enemy, m_character, 10, 5f, null);
        Host.Run(1.2f);
        Assert.Equal(0, m_enemy.Health);
        Assert.False(poison.IsActive);
    }

    [Fact]
    public void ASkillIsRefusedUnequippedCoolingDownShortOfEnergyOrDuringAnotherAndDeathAbortsOnlyOneThatCanBe()
    {
        Scene(PlayerClassType.Warrior,
            Rank<Courage>("m_attackPowerBonus", 5, "m_duration", 10f),
            Rank<HeavySmash>("m_damageMultiplier", 100, "m_enemyMask", Hitboxes),
            Rank<Spinner>("m_damage", 30));
        PlayerClass warrior = m_classes.Warrior;
        warrior.skills[2] = null;

        // Slot 2 was emptied and slot 7 doesn't exist, so both are refused.
        Assert.False(m_player.UseSkill(2));
        Assert.False(m_player.UseSkill(7));
        Assert.True(m_player.UseSkill(0));
        // Refused while skill 0's animation is still playing.
        Assert.False(m_player.UseSkill(1));
        Host.Run(2f);
        Assert.Equal(5, warrior.Stats.AttackPower);
        // Still refused, because nothing here calls Skill.Update, so the cooldown has not run down
        // during the 2 s.
        Assert.False(m_player.UseSkill(0));

        // As SkillManager ticks the class's skills, the cooldown runs out; but not without the energy.
        for (int i = 0; i < 31; i++)
        {
            // Each step is followed by one Update, as SkillManager would give per frame; 31 are
            // enough to bring the 1 s cooldown to 0.
            Host.Step();
            m_skills[0].Update();
        }
        Assert.Equal(0f, m_skills[0].Cooldown);
        m_character.RestoreEnergy(-85);
        // One cast took 10 of the 100, and −85 leaves 5. The 10-energy cost is then refused and
        // nothing is taken.
        Assert.False(m_player.UseSkill(0));
        Assert.Equal(5, m_character.Energy);
        m_character.RestoreEnergy(100);

        // Dying before the buff is cast aborts the courage, and its buff with it.
        Assert.True(m_player.UseSkill(0));
        Host.Run(0.2f);
        // At 0.2 s the buff, which is cast at the 0.5 s execute step, hasn't been applied. Death
        // aborts the skill, so the buff never is.
        m_character.TakeDamage(m_enemy, 100);
        Host.Run(2f);
        Assert.Equal(0, warrior.Stats.AttackPower);

        // The heavy smash can't be aborted: it plays on and takes its damage buff back at its end.
        m_character.Heal(100);
        Assert.True(m_player.UseSkill(1));
        Host.Run(0.2f);
        // The heal brought the player back, and by 0.2 s heavy smash has applied its ×2
        // multiplier.
        Assert.Equal(2f, warrior.Stats.DamageMultiplier);
        m_character.TakeDamage(m_enemy, 100);
        Host.Run(2f);
        Assert.Equal(1f, warrior.Stats.DamageMultiplier);
    }

    [Fact]
    public void TheDatabaseFindsSkillsByClassAndIDAndASkillUnlocksItsRanksInOrderForGoldAndRestoresASavedRankAndCooldown()
    {
        Scene(PlayerClassType.Warrior, Rank<Spinner>("m_damage", 30));
        Skill skill = m_skills[0];
        var ranks = new List<Skill.Rank>
        {
            new Skill.Rank { instance = Rank<Spinner>("m_damage", 30), price = 50 },
            new Skill.Rank { instance = Rank<Spinner>("m_damage", 60), price = 200 },
        };
        // The ranks are swapped for two priced ranks and the skill starts locked; Initialize reads
        // them again.
        Set(skill, "m_ranks", ranks, "m_startUnlocked", false);
        skill.Initialize();

        Assert.Same(skill, SkillDatabase.GetSkill(PlayerClassType.Warrior, 0));
        // The mage's list is empty in this scene, and no warrior skill has ID 1.
        Assert.Null(SkillDatabase.GetSkill(PlayerClassType.Mage, 0));
        Assert.Null(SkillDatabase.GetSkill(PlayerClassType.Warrior, 1));
        Assert.False(skill.CanBeEquipped);
        Assert.False(m_player.UseSkill(0));
        // The first rank's price is asked while nothing is unlocked.
        Assert.Equal(50, skill.NextRankPrice);
        skill.UnlockNextRank(m_character);
        Assert.True(skill.CanBeEquipped);
        Assert.Equal(200, skill.NextRankPrice);
        skill.UnlockNextRank(m_character);
        Assert.Equal(1, skill.CurrentRankIndex);
        Assert.False(skill.CanUnlockNextRank(m_character));
        // With both ranks unlocked there is no next rank, so unlocking is refused and the price
        // reads 0.
        Assert.Equal(0, skill.NextRankPrice);

        // A saved rank and cooldown come back; the rank in force is the one used.
        skill.Initialize(0, 4f);
        Assert.Equal(0, skill.CurrentRankIndex);
        Assert.False(m_player.UseSkill(0));
        skill.Initialize(1, 0f);
        // The spinner deals rank 1's 60 damage.
        Assert.Equal(60, UseAndSwing(0, m_sword));
    }

    [Fact]
    public void TheClassManagerSwitchesToAnUnlockedClassWhoseStatsHealthModelsSkillsAndBuffsThePlayerThenHas()
    {
        UnityEngine.UI.Image bar = null;
        // The health bar is made during the scene load through m_build.
        m_build = () => bar = new GameObject("HealthBar").AddComponent<UnityEngine.UI.Image>().gameObject.AddComponent<Beldavik.UI.HealthBar>().GetComponent<UnityEngine.UI.Image>();
        Scene(PlayerClassType.Warrior, Rank<Courage>("m_attackPowerBonus", 5, "m_duration", 10f));
        var changes = new List<PlayerClass>();
        m_classes.ClassChanged += changes.Add;
        Use(0);
        m_character.TakeDamage(m_enemy, 30);
        // 30 damage on a 100 maximum leaves the bar 70 % full.
        Assert.Equal(0.7f, bar.fillAmount, 3);

        // The ranger can't be chosen until it is bought.
        Assert.False(m_classes.ChangeClass(PlayerClassType.Ranger));
        m_classes.UnlockPlayerClass(PlayerClassType.Ranger);
        Assert.True(m_classes.ChangeClass(PlayerClassType.Ranger));
        Assert.Same(m_classes.Ranger, m_player.CurrentClass);
        // ClassChanged fired once, with the ranger.
        Assert.Equal(new[] { m_classes.Ranger }, changes.ToArray());
        // The ranger has its own health, full at its 80 maximum, and none of the warrior's buffs.
        Assert.Equal(80, m_character.Health);
        Assert.Equal(1f, bar.fillAmount);
        Assert.Equal(0, m_character.Stats.AttackPower);
        Assert.False(m_classes.Warrior.model.activeSelf);
        Assert.True(m_classes.Ranger.model.activeSelf);
        // Only the warrior's slots were filled, so the ranger has no skill 0.
        Assert.False(m_player.UseSkill(0));
        m_character.TakeDamage(m_enemy, 20);

        // Changing to the current class, or to the still-locked mage, is refused.
        Assert.False(m_classes.ChangeClass(PlayerClassType.Ranger));
        Assert.False(m_classes.ChangeClass(PlayerClassType.Mage));
        Assert.True(m_classes.ChangeClass(PlayerClassType.Warrior));
        // The warrior comes back with its 70 health and its courage bonus, while the ranger keeps
        // the 60 it had after taking 20.
        Assert.Equal(70, m_character.Health);
        Assert.Equal(60, m_classes.Ranger.Health);
        Assert.Equal(5, m_character.Stats.AttackPower);
        Assert.Same(m_sword.gameObject, m_player.CurrentClass.weaponModels[0]);
    }

    [Fact]
    public void ExperienceRaisesTheLevelAtEachThresholdTwiceWhileDoubleXPLastsAndTheLevelGatesASkillsRank()
    {
        Scene(PlayerClassType.Warrior, Rank<Spinner>("m_damage", 30));
        Skill skill = m_skills[0];
        Set(skill, "m_ranks", new List<Skill.Rank> { new Skill.Rank { instance = Rank<Spinner>() }, new Skill.Rank { instance = Rank<Spinner>(), requiredLevel = 3 } });
        skill.Initialize();

        // Level 2 needs 100 experience: 99 isn't enough, and one more reaches it.
        m_character.GainXP(99);
        Assert.Equal(1, m_character.Level);
        m_character.GainXP(1);
        Assert.Equal(2, m_character.Level);
        // The second rank requires level 3.
        Assert.False(skill.CanUnlockNextRank(m_character));

        var doubleXP = new DoubleXPBuff(new UsableItem());
        m_classes.Warrior.AddBuff(doubleXP);
        m_character.GainXP(150);
        // The double XP buff turns 150 into 300: 100 + 300 = 400, which reaches level 3.
        Assert.Equal(400, m_character.Experience);
        Assert.Equal(3, m_character.Level);
        Assert.True(skill.CanUnlockNextRank(m_character));

        doubleXP.Expire();
        // A step after Expire lets the buff be removed, so 10 now gives just 10.
        Host.Step();
        m_character.GainXP(10);
        Assert.Equal(410, m_character.Experience);
    }

    /// <summary>A skill whose ranks cost the prices given.</summary>
    internal static Skill Learnable(int id, bool startUnlocked, params int[] prices)
    {
        // Each price becomes one Spinner rank costing that much.
        var ranks = new List<Skill.Rank>();
        foreach (int price in prices) ranks.Add(new Skill.Rank { instance = Rank<Spinner>(), price = price });
        return Set(ScriptableObject.CreateInstance<Skill>(), "m_id", id, "m_startUnlocked", startUnlocked, "m_ranks", ranks);
    }

    [Fact]
    public void SkillManagerEquipsAndUnequipsSlotsPerClassUnlocksRanksForGoldAndSavesTheRanks()
    {
        Skill smash = Learnable(0, true, 0, 40), spin = Learnable(1, false, 50);
        ItemTests.Player(smash, spin);
        var manager = PlayerController.GetInstance().GetComponent<SkillManager>();
        var inventory = PlayerController.GetInstance().Inventory;
        Skill[] slots = PlayerController.GetInstance().GetComponent<PlayerClassManager>().Warrior.skills;
        // Only the start-unlocked smash is equipped, in slot 0 of four.
        Assert.Equal(new[] { smash, null, null, null }, slots);

        // spin is locked, so equipping returns −1, and with no gold unlocking fails.
        Assert.Equal(-1, manager.EquipSkill(PlayerClassType.Warrior, 1));
        Assert.False(manager.UnlockNextRank(PlayerClassType.Warrior, 1));
        inventory.AddGold(60);
        Assert.True(manager.UnlockNextRank(PlayerClassType.Warrior, 1));
        // 60 − 50 leaves 10 gold, and spin goes into slot 1.
        Assert.Equal((10, 1), (inventory.Gold, manager.EquipSkill(PlayerClassType.Warrior, 1)));
        Assert.False(manager.IsSkillEquipped(PlayerClassType.Ranger, 1));
        manager.UnequipSkill(PlayerClassType.Warrior, 0);
        // Unequipping smash moves spin up to slot 0.
        Assert.Equal(new[] { spin, null, null, null }, slots);

        // The save is taken before smash's second rank is bought, so loading it puts both skills
        // back to rank 0.
        SkillSaveData saved = manager.Save();
        inventory.AddGold(40);
        manager.UnlockNextRank(PlayerClassType.Warrior, 0);
        Assert.Equal(1, smash.CurrentRankIndex);
        manager.Load(saved);
        Assert.Equal((0, 0), (smash.CurrentRankIndex, spin.CurrentRankIndex));
    }
}
