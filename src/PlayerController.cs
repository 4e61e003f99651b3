using UnityEngine;

/// <summary>
/// The player's controller, of which one instance lives in the scene. This file holds its core:
/// the instance, the player's character and the projectile held before a shot. Other areas add
/// their members in their own partial files (PlayerController.&lt;Area&gt;.cs).
/// </summary>
public partial class PlayerController : MonoBehaviour
{
    /// <summary>
    /// The equipped weapon's projectile, and the hand socket a projectile is held in until it is
    /// fired.
    /// </summary>
    [SerializeField]
    private CombatProjectile m_projectile;
    [SerializeField]
    private Transform m_projectileSocket;

    private static PlayerController s_instance;

    private PlayerCharacter m_character;
    private PooledProjectile m_projectileInstance;

    /// <summary>
    /// The player's controller, or null when there is no player. Found on first use, so callers
    /// that wake before the player still get it.
    /// </summary>
    public static PlayerController GetInstance()
    {
        if (s_instance == null)
        {
            s_instance = FindObjectOfType<PlayerController>();
        }

        return s_instance;
    }

    public static GameObject GetGameObject()
    {
        PlayerController instance = GetInstance();
        return instance != null ? instance.gameObject : null;
    }

    public static bool Exists
    {
        get { return GetInstance() != null; }
    }

    public PlayerCharacter Character
    {
        get
        {
            if (m_character == null)
            {
                m_character = GetComponent<PlayerCharacter>();
            }

            return m_character;
        }
    }

    /// <summary>
    /// True while aiming picks the target, so hits do not change it.
    /// </summary>
    public bool IsAutoAiming { get; protected set; }

    /// <summary>
    /// True while a projectile is held and shown.
    /// </summary>
    public bool IsProjectileVisible
    {
        get { return m_projectileInstance != null && m_projectileInstance.gameObject.activeSelf; }
    }

    private void Awake()
    {
        s_instance = this;
        if (Character != null)
        {
            Character.HealthDepleted += HandleHealthDepleted;
        }
    }

    private void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    /// <summary>
    /// Takes a projectile of the equipped weapon into the hand, unless one is already held.
    /// </summary>
    public void OnInstantiateProjectile()
    {
        if (m_projectile != null && m_projectileInstance == null)
        {
            m_projectileInstance = m_projectile.Spawn();
            m_projectileInstance.transform.SetParent(m_projectileSocket, false);
            m_projectileInstance.transform.localPosition = Vector3.zero;
            m_projectileInstance.transform.localRotation = Quaternion.identity;
        }
    }

    public void OnHideProjectile()
    {
        if (m_projectileInstance != null)
        {
            m_projectileInstance.gameObject.SetActive(false);
        }
    }

    public void OnShowProjectile()
    {
        if (m_projectileInstance != null)
        {
            m_projectileInstance.gameObject.SetActive(true);
        }
    }
}
