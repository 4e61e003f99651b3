using System;
using System.Collections.Generic;
using System.Reflection;
using Beldavik.Skills;
using Beldavik.Skills.Mage;
using Beldavik.Skills.Ranger;
using Beldavik.Skills.Warrior;
using Beldavik.Tests;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SkillTests : SceneTest
{
    const int HITBOX_LAYER = 9;
    static readonly LayerMask Hitboxes = 1 << HITBOX_LAYER;

    /// <summary>The main camera's shakes, as CameraShake gets them.</summary>
    class Shakes : MonoBehaviour
    {
        public List<string> names = new List<string>();
        void OnCameraShake(string profile) { names.Add(profile); }
    }

    PlayerController m_player;
    PlayerCharacter m_character;
    PlayerClassManager m_classes;
    List<Skill> m_skills = new List<Skill>();
    Character m_enemy;
    Animator m_enemyAnimator;
    SwordStatus m_sword;
    ShieldStatus m_shield;
    Shakes m_shakes;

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
        for (int i = 0; i < fields.Length; i += 2) Host.Set(target, (string)fields[i], fields[i + 1]);
        return target;
    }

    static T Rank<T>(params object[] fields) where T : SkillInstance { return Set(ScriptableObject.CreateInstance<T>(), fields); }

    /// <summary>100 health and energy, 10 physical damage, no resistance to statuses, the given fields.</summary>
    static CharacterStats Stats(params object[] fields)
    {
        var stats = new CharacterStats();
        stats.Reset();
        Set(stats, "m_maxHealth", 100, "m_maxEnergy", 100, "m_physicalDamage", new IntRange(10, 10), "m_magicalDamage", new IntRange(0, 0),
            "m_stunResistance", -1, "m_iceResistance", -1, "m_fireResistance", -1, "m_poisonResistance", -1);
        return Set(stats, fields);
    }

    /// <summary>The faction table: the player and the bandits are enemies.</summary>
    static void Factions()
    {
        var settings = ScriptableObject.CreateInstance<FactionSettings>();
        Type maskType = typeof(FactionSettings).GetNestedType("Mask", BindingFlags.NonPublic);
        foreach (string table in new[] { "m_conflictMasks", "m_allianceMasks", "m_neutralityMasks" })
        {
            Array masks = Array.CreateInstance(maskType, 13);
            for (int i = 0; i < 13; i++) masks.SetValue(Set(Activator.CreateInstance(maskType), "data", new bool[13]), i);
            Host.Set(settings, table, masks);
        }
        Array conflicts = Host.Get<Array>(settings, "m_conflictMasks");
        Host.Get<bool[]>(conflicts.GetValue(FactionUtils.GetFactionIndex(Faction.Player)), "data")[FactionUtils.GetFactionIndex(Faction.Bandit)] = true;
        Host.Get<bool[]>(conflicts.GetValue(FactionUtils.GetFactionIndex(Faction.Bandit)), "data")[FactionUtils.GetFactionIndex(Faction.Player)] = true;
        Host.RegisterResource(RPGUtils.FACTION_SETTINGS_PATH, settings);
    }

    static GameObject Box(string name, Vector3 position, Vector3 size, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    /// <summary>A visual effect's prefab; its particles may carry a trigger volume with a helper.</summary>
    static GameObject Effect(string name, float duration = 0.5f, Action<GameObject> particles = null)
    {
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
        box.isTrigger = true;
        go.AddComponent<T>();
    }

    /// <summary>A skill's projectile prefab: a holder whose pool makes the projectiles built here.</summary>
    static GameObject Projectile(string name, float lifespan, Action<GameObject, PooledProjectile> build)
    {
        var template = Host.Prefab(name + "Shot", go => build(go, Add<PooledProjectile>(go, "m_lifespan", lifespan)));
        return Host.Prefab(name, go => Add<CombatProjectile>(go, "m_projectileTemplate", template));
    }

    static void Small(GameObject go)
    {
        var sphere = go.AddComponent<SphereCollider>();
        sphere.radius = 0.1f;
        sphere.isTrigger = true;
    }

    /// <summary>A flying trigger that expires on what it meets.</summary>
    static GameObject Flying(string name, Vector3 direction, Action<GameObject> extra = null)
    {
        return Projectile(name, 1f, (go, pooled) =>
        {
            Small(go);
            var controller = Add<SkillProjectileController>(go, "m_direction", direction, "m_speed", 20f);
            Host.AddPersistentListener(Host.Get<UnityEvent>(controller, "m_onCollided"), pooled, "Expire");
            if (extra != null) extra(go);
        });
    }

    static GameObject Bullet(bool penetrate = false)
    {
        return Projectile("Bullet", 0.2f, (go, pooled) => Add<SkillBulletController>(go, "m_collisionMask", Hitboxes, "m_range", 10f,
            "m_collisionRadius", 0.3f, "m_penetrate", penetrate, "m_spawnHitEffectPrefab", Effect("Flash")));
    }

    static GameObject Arrow()
    {
        return Projectile("Arrow", 1f, (go, pooled) =>
        {
            Small(go);
            Add<ArrowController>(go, "m_direction", Vector3.forward, "m_speed", 20f);
            go.AddComponent<ProjectileStatus>();
        });
    }

    static PlayerClass Class(PlayerClassType type, params object[] stats)
    {
        return Set(new PlayerClass(), "m_type", type, "m_stats", Stats(stats));
    }

    /// <summary>
    /// The player playing the class, with the ranks as its skills in its slots (skill i has ID i, costs 10 energy
    /// and cools down for a second), holding a sword and a shield; its animator's skill state starts and ends the
    /// skill and raises the shot at 0.3 and the execute step at 0.5 of its second. A bandit dummy stands 3 m ahead.
    /// </summary>
    void Scene(PlayerClassType type, params SkillInstance[] ranks)
    {
        Factions();
        var asset = ScriptableObject.CreateInstance<SkillDatabaseAsset>();
        asset.warriorSkills = new List<Skill>();
        asset.rangerSkills = new List<Skill>();
        asset.mageSkills = new List<Skill>();
        for (int i = 0; i < ranks.Length; i++)
        {
            m_skills.Add(Set(ScriptableObject.CreateInstance<Skill>(), "m_id", i, "m_startUnlocked", true, "m_energyCost", 10, "m_cooldownTime", 1f,
                "m_animationTrigger", "Skill", "m_ranks", new List<Skill.Rank> { new Skill.Rank { instance = ranks[i] } }));
        }
        (type == PlayerClassType.Warrior ? asset.warriorSkills : type == PlayerClassType.Ranger ? asset.rangerSkills : asset.mageSkills).AddRange(m_skills);

        Host.Load(() =>
        {
            var popup = Host.Prefab("Popup", go => Add<DamagePopup>(go, "m_text", go.AddComponent<UnityEngine.UI.Text>()));
            Add<DamagePopupManager>(new GameObject("Popups"), "m_damagePopupPrefab", popup);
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
            m_sword = Box("Sword", new Vector3(0.5f, 1f, 0.5f), new Vector3(0.1f, 0.1f, 1f), player.transform).AddComponent<SwordStatus>();
            Host.Set(m_sword, "m_trail", new GameObject("Trail"));
            m_shield = Box("Shield", new Vector3(-0.5f, 1f, 0.5f), new Vector3(0.5f, 0.5f, 0.1f), player.transform).AddComponent<ShieldStatus>();
            PlayerClass warrior = Class(PlayerClassType.Warrior);
            warrior.weaponModels.Add(m_sword.gameObject);
            warrior.shieldModel = m_shield.gameObject;
            m_classes = Add<PlayerClassManager>(player, "m_warrior", warrior, "m_ranger", Class(PlayerClassType.Ranger), "m_mage", Class(PlayerClassType.Mage));
            m_character = Add<PlayerCharacter>(player, "m_faction", Faction.Player);
            player.AddComponent<PlayerCombatController>();
            Add<CharacterHitbox>(Box("Hitbox", Vector3.up, new Vector3(1f, 2f, 1f), player.transform), "m_root", player);

            var enemy = new GameObject("Bandit") { tag = "Enemy" };
            enemy.transform.position = new Vector3(0f, 0f, 3f);
            enemy.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            m_enemy = Add<Character>(enemy, "m_stats", Stats("m_maxHealth", 1000, "m_blockReduction", 100), "m_faction", Faction.Bandit);
            var hitbox = Box("Hitbox", new Vector3(0f, 1f, 3f), new Vector3(1f, 2f, 1f), enemy.transform);
            hitbox.layer = HITBOX_LAYER;
            Add<CharacterHitbox>(hitbox, "m_root", enemy);
            m_enemyAnimator = enemy.AddComponent<Animator>();
            Add<TrainingDummy>(enemy, "m_animator", m_enemyAnimator, "m_character", m_enemy, "m_renderer", enemy.AddComponent<MeshRenderer>(), "m_resurectDelay", 100f);

            Add<SkillDatabase>(new GameObject("SkillDatabase"), "m_databaseAsset", asset);
        });
        m_sword.SetAttacker(m_character);
        // As SkillManager equips them; a class other than the warrior is bought first.
        m_classes.InitializeSkills(ranks.Length);
        if (type != PlayerClassType.Warrior)
        {
            m_classes.UnlockPlayerClass(type);
            m_classes.ChangeClass(type);
        }
        m_skills.CopyTo(m_classes.CurrentClass.skills);
    }

    /// <summary>Uses the skill through the touch controls and plays its animation out; gives the damage the bandit took.</summary>
    int Use(int id, float seconds = 2f)
    {
        int health = m_enemy.Health;
        MobileInputAdapter.UseSkill(id);
        Host.Run(seconds);
        return health - m_enemy.Health;
    }

    /// <summary>Moves the weapon through the bandit and back, its collision window open.</summary>
    void Swing(Component weapon)
    {
        Vector3 rest = weapon.transform.position;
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
        Assert.Equal(20, health - m_enemy.Health);
        Host.Run(1.8f);
        Assert.True(m_enemyAnimator.GetBool("IsStunned"));
        Assert.False(trail.activeSelf);
        Swing(m_sword);
        Assert.Equal(10, health - 20 - m_enemy.Health);

        // Slasher adds half and shakes the camera at each hit; spinner and shield bash deal their own damage.
        Assert.Equal(15, UseAndSwing(2, m_sword));
        Assert.Equal(30, UseAndSwing(3, m_sword));
        Assert.Equal(25, UseAndSwing(4, m_shield));
        Assert.Equal(2, m_shakes.names.FindAll(n => n == "SwordShake").Count);

        // Life and death heals the warrior by a tenth of its health at each hit while it lasts.
        Use(5);
        Assert.Equal(10, m_classes.Warrior.GetBuff<LifeAndDeathBuff>().LifeOnHit);
        m_character.TakeDamage(m_enemy, 50);
        Swing(m_sword);
        Assert.Equal(60, m_character.Health);

        // Execute doubles an unblockable hit on a healthy enemy and kills one at half health or less.
        m_enemy.IsBlocking = true;
        Assert.Equal(20, UseAndSwing(6, m_sword));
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
        Assert.Equal(0.5f, m_enemyAnimator.speed);
        Assert.Same(m_enemy, m_character.GetComponent<CombatController>().CurrentTarget);
        Assert.Equal(30, Use(1));
        Assert.True(m_enemyAnimator.GetBool("IsStunned"));
        Assert.Equal(1f, m_enemyAnimator.speed);
        Assert.Equal(30, Use(2));
        Assert.True(m_enemy.GetComponent<StunStatus>().IsActive);
        Assert.Equal(20, Use(3));
        Assert.True(m_enemy.GetComponent<FreezeStatus>().IsActive);
        Assert.False(m_enemyAnimator.GetBool("IsStunned"));
        Assert.Equal(0f, m_enemyAnimator.speed);
        Assert.Equal(1f, m_classes.Ranger.Stats.DamageMultiplier);

        // Their own damage; the poisoned arrow doubles and its poison hurts at once; one arrow rains on the target.
        Assert.Equal(30, Use(4));
        Assert.Equal(30, Use(5));
        Assert.Equal(30, Use(6));
        Assert.Equal(25, Use(7));
        Assert.Equal(30, Use(8));
        Assert.Null(m_classes.Ranger.overrideProjectile);

        // Brave raises the ranger's attack power while it lasts.
        Use(9);
        Assert.Equal(5, m_classes.Ranger.Stats.AttackPower);
        Host.Run(2f);
        Assert.Equal(0, m_classes.Ranger.Stats.AttackPower);
    }

    [Fact]
    public void MageSkillsBurnFreezeKnockDownHealAndBuffAsTheirRanksSay()
    {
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
        Assert.Equal(0, Use(3));
        Assert.Equal(70, m_character.Health);
        Assert.Equal(80, m_character.Energy);

        // The shockwave knocks down, the shards freeze; lightning, meteors and the storm's two seconds strike.
        Assert.Equal(30, Use(4));
        Assert.True(m_enemyAnimator.GetBool("KnockDown"));
        Assert.Equal(30, Use(5));
        Assert.Equal(0f, m_enemyAnimator.speed);
        Assert.Equal(30, Use(6));
        Assert.Equal(35, Use(7));
        Assert.Equal(20, Use(8));
        Assert.Contains("StormSkillShake", m_shakes.names);

        // Faith and protection raise the mage's spell power and magic resistance.
        Use(9);
        Use(10);
        Assert.Equal(5, m_classes.Mage.Stats.SpellPower);
        Assert.Equal(5, m_classes.Mage.Stats.MagicResistance);
        Assert.Equal(0, m_classes.Warrior.Stats.SpellPower);
    }
}
