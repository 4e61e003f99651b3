/*
 * Base for AI character controllers: it gathers the Character, AI rig, entity rig and Animator,
 * and declares the equipment, combat, projectile and status-effect callbacks that subclasses
 * implement. When a runtime avatar generator exists, the AI entity stays inactive until the avatar
 * is created, then the Animator and weapon sockets come from the avatar and equipment is loaded;
 * otherwise equipment loads during Awake. Helpers load item models and projectile prefabs from
 * Resources by the item's paths and find sockets by bone name.
 */
using System;
using UnityEngine;

/// <summary>
/// This class handles local presentation of enemy characters.
/// </summary>
public abstract class AIController : MonoBehaviour, IStatusEffectHandler
{
    /// <summary>
    /// Bones that item models and projectiles attach to, looked up by name; overwritten by the
    /// avatar prefab's sockets when an avatar is generated.
    /// </summary>
    [SerializeField]
    private Transform[] m_weaponSockets;

    private Character m_character;
    private RAIN.Core.AIRig m_aiRig;
    private RAIN.Entities.EntityRig m_entityRig;
    private Animator m_animator;

    public abstract EquipableItem Weapon { get; }
    public abstract bool IsProjectileVisible { get; }

    protected RAIN.Core.AI AI
    {
        get { return m_aiRig.AI; }
    }

    protected Animator Animator
    {
        get { return m_animator; }
    }

    protected Character Character
    {
        get { return m_character; }
    }

    /// <summary>
    /// Subclasses overriding Awake must call this base, since it fills the fields the protected
    /// accessors return and hooks death and avatar events.
    /// </summary>
    protected virtual void Awake()
    {
        m_character = GetComponent<Character>();
        m_aiRig = GetComponentInChildren<RAIN.Core.AIRig>();
        m_entityRig = GetComponentInChildren<RAIN.Entities.EntityRig>();
        // Health running out is forwarded to the subclass through OnDead.
        m_character.HealthDepleted += delegate { OnDead(); };

        RuntimeAvatarGenerator avatarGenerator = GetComponent<RuntimeAvatarGenerator>();
        if (avatarGenerator != null)
        {
            // The entity stays inactive until OnUMAAvatarCreated enables it; CharacterUpdated
            // re-fetches the Animator so later avatar rebuilds use the current one.
            m_entityRig.Entity.IsActive = false;
            avatarGenerator.CharacterCreated += OnUMAAvatarCreated;
            avatarGenerator.CharacterUpdated += delegate { m_animator = GetComponentInChildren<Animator>(); ; };
        }
        else
        {
            m_animator = GetComponentInChildren<Animator>();
            m_entityRig.Entity.IsActive = true;
            OnLoadEquipment();
        }
    }

    private void OnUMAAvatarCreated()
    {
        Beldavik.Customization.AvatarPrefabSettings cachedPrefab = GetComponentInChildren<Beldavik.Customization.AvatarPrefabSettings>();
        m_animator = GetComponentInChildren<Animator>();
        m_weaponSockets = cachedPrefab.weaponSockets;

        m_entityRig.Entity.IsActive = true;
        OnLoadEquipment();
    }

    /// <summary>
    /// Returns the prefab asset, not an instance, so callers must instantiate it; returns null with
    /// a logged error when the path fails to load, or with a warning when the path is empty.
    /// </summary>
    protected GameObject LoadItemModel(EquipableItem item)
    {
        if (!string.IsNullOrEmpty(item.weaponModelPath))
        {
            GameObject itemModelPrefab = Resources.Load<GameObject>(item.weaponModelPath);
            if (itemModelPrefab == null)
            {
                Debug.LogError("Failed to load model for item " + item.name);
            }

            return itemModelPrefab;
        }
        else
        {
            Debug.LogWarning("You did not assign a model path for the item " + item.name);
        }

        return null;
    }

    /// <summary>
    /// Same contract as LoadItemModel, except that an empty path on a melee or bow item returns
    /// null without a warning.
    /// </summary>
    protected GameObject LoadItemProjectilePrefab(EquipableItem item)
    {
        if (!string.IsNullOrEmpty(item.projectilePrefabPath))
        {
            GameObject itemPrefab = Resources.Load<GameObject>(item.projectilePrefabPath);
            if (itemPrefab == null)
            {
                Debug.LogError("Failed to load attack prefab for item " + item.name);
            }

            return itemPrefab;
        }
        else
        {
            // A missing projectile path is expected for bows, whose arrows come from the quiver,
            // and for melee weapons.
            if (item.type != EquipableType.Melee && item.type != EquipableType.Bow)
            {
                Debug.LogWarning("You did not assign an attack prefab path for item " + item.name);
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first socket with exactly this name, or null when none matches.
    /// </summary>
    protected Transform FindWeaponSocket(string name)
    {
        foreach (Transform socket in m_weaponSockets)
        {
            if (socket.name == name)
                return socket;
        }

        return null;
    }

    protected abstract void OnLoadEquipment();
    protected abstract void OnValidateOpponents();
    protected abstract void OnDead();
    public abstract void OnCancelProjectile();
    public abstract void OnHideProjectile();
    public abstract void OnShowProjectile();
    public abstract bool OnStunBegin(Character attacker);
    public abstract void OnStunEnd();
    public abstract bool OnSlowDownBegin(Character attacker, int percentage);
    public abstract void OnSlowDownEnd();
    public abstract bool OnKnockDownBegin(Character attacker, Vector3 awayFrom);
    public abstract void OnKnockDownEnd();
    public abstract void OnAssistanceRequested(GameObject opponent);
    protected abstract void OnTakeWeaponFromMountSlot();
    protected abstract void OnPutWeaponInMountSlot();
    protected abstract void OnSynchroniseWithOpponentAttack(String clipID);
    public abstract void OnHitByAttack(AttackHitInfo hitInfo);
}
