/*
 * Drives an aim IK solver so an AI character points at its combat target or, without one, at a
 * default point. Start subscribes to the CombatController's target-change event and creates a
 * child transform that the solver aims at; Update moves that transform each frame to the enemy's
 * marker, the default target, or a point just ahead of the character. When a runtime avatar
 * generator is present, setup waits for its CharacterCreated event, which copies aim settings from
 * the spawned avatar, binds the solver and then configures the aimed transform from the ranged
 * AI's weapon.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class AIAimController : MonoBehaviour
{
    /// <summary>
    /// Solver whose target, aimed transform and axis are set here; it may be empty in the inspector
    /// and found on the generated avatar later, and each use checks it for null.
    /// </summary>
    [SerializeField]
    private AimIK m_aimIK;
    [SerializeField]
    private Transform m_defaultAimTarget;
    [SerializeField]
    private Transform m_defaultAimTransform;
    [SerializeField]
    private Vector3 m_defaultAimAxis;
    /// <summary>
    /// Candidate bones searched by exact name in FindAimTransform; replaced by the avatar prefab's
    /// list when an avatar is generated.
    /// </summary>
    [SerializeField]
    private Transform[] m_aimTransforms;

    /// <summary>
    /// Child name looked up under the current combat target; when no child has it, the target's
    /// root transform is aimed at instead.
    /// </summary>
    [SerializeField]
    private string m_aimMarkerName = "hit_marker";

    /// <summary>
    /// Proxy the solver aims at; its position is rewritten every Update, so switching targets never
    /// requires changing the solver's target.
    /// </summary>
    private Transform m_reticleAimTarget;
    private Transform m_enemyAimTarget;
    private CombatController m_combatController;

    public Transform AimTarget
    {
        get { return m_reticleAimTarget; }
    }

    private void Start()
    {
        m_combatController = GetComponent<CombatController>();
        m_combatController.TargetChanged += OnPlayerTargetChanged;

        // Make an aim target that we can use to manage when target changes occur etc.
        GameObject aimTarget = new GameObject("_aim_target");
        // With worldPositionStays false the proxy starts at this character's origin until the
        // first Update moves it.
        aimTarget.transform.SetParent(this.transform, false);

        m_reticleAimTarget = aimTarget.transform;

        RuntimeAvatarGenerator avatarGenerator = GetComponent<RuntimeAvatarGenerator>();
        // Without an avatar generator the serialized fields are final, so the solver is bound at
        // once; with one, binding waits for HandleAvatarCreated.
        if (avatarGenerator != null)
        {
            avatarGenerator.CharacterCreated += HandleAvatarCreated;
        }
        else
        {
            Initialize();
        }
    }

    /// <summary>
    /// Overwrites every aim setting from the avatar's prefab settings, then binds the solver and
    /// applies weapon aim, in that order because OnAIEquipmentLoaded needs m_aimIK and the default
    /// transform and axis filled in.
    /// </summary>
    private void HandleAvatarCreated()
    {
        Beldavik.Customization.AvatarPrefabSettings cachedPrefab = GetComponentInChildren<Beldavik.Customization.AvatarPrefabSettings>();
        m_defaultAimTarget = cachedPrefab.defaultAimTarget;
        m_defaultAimTransform = cachedPrefab.defaultAimTransform;
        m_defaultAimAxis = cachedPrefab.defaultAimAxis;
        m_aimTransforms = cachedPrefab.aimTransforms;
        m_aimIK = GetComponentInChildren<AimIK>();

        Initialize();

        OnAIEquipmentLoaded();
    }

    private void Initialize()
    {
        if (m_aimIK != null)
        {
            m_aimIK.solver.target = m_reticleAimTarget;
        }
    }

    private void OnDestroy()
    {
        if (m_combatController != null)
        {
            m_combatController.TargetChanged -= OnPlayerTargetChanged;
        }
    }

    private void Update()
    {
        // With no target and no default target, a character at (0,0,0) facing +Z aims at
        // (0,1.5,1): one unit forward and 1.5 up.
        if (m_combatController.CurrentTarget == null)
        {
            if (m_defaultAimTarget != null)
            {
                m_reticleAimTarget.position = m_defaultAimTarget.position;
            }
            else
            {
                m_reticleAimTarget.position =
                    this.transform.position + this.transform.forward + (Vector3.up * 1.5f);
            }
        }
        else
        {
            // m_enemyAimTarget is refreshed by OnPlayerTargetChanged whenever the target changes,
            // so no search happens here.
            m_reticleAimTarget.position = m_enemyAimTarget.position;
        }
    }

    /// <summary>
    /// Caches the aim point for the new target once, so Update avoids a hierarchy search each
    /// frame.
    /// </summary>
    private void OnPlayerTargetChanged()
    {
        if (m_combatController.CurrentTarget != null)
        {
            m_enemyAimTarget = m_combatController.CurrentTarget.transform.Find(m_aimMarkerName);
            if (m_enemyAimTarget == null)
            {
                m_enemyAimTarget = m_combatController.CurrentTarget.transform;
            }
        }
        else
        {
            m_enemyAimTarget = null;
        }
    }

    /// <summary>
    /// Also reached by the ranged controller's SendMessage after it equips; an AI without
    /// AIControllerRanged has no weapon and gets the default transform and axis.
    /// </summary>
    public void OnAIEquipmentLoaded()
    {
        var rangedAI = GetComponent<AIControllerRanged>();
        EquipableItem weapon = rangedAI != null ? rangedAI.Weapon : null;

        if (weapon != null)
        {
            // rifle
            if (m_aimIK != null)
            {
                // An empty or unmatched aim transform name yields null here, which falls through
                // to the default pair below.
                m_aimIK.solver.transform = this.FindAimTransform(weapon.aimTransform);
                if (m_aimIK.solver.transform != null)
                {
                    m_aimIK.solver.axis = weapon.aimAxis;
                }
                else
                {
                    // Use the default forward aim transform
                    m_aimIK.solver.transform = m_defaultAimTransform;
                    m_aimIK.solver.axis = m_defaultAimAxis;
                }
            }
        }
        else
        {
            // Default to forward aiming
            if (m_aimIK != null)
            {
                m_aimIK.solver.transform = m_defaultAimTransform;
                m_aimIK.solver.axis = m_defaultAimAxis;
            }
        }
    }

    /// <summary>
    /// Linear search returning the first bone whose name matches exactly, or null for an empty name
    /// or an empty or missing list.
    /// </summary>
    public Transform FindAimTransform(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;

        if (m_aimTransforms == null || m_aimTransforms.Length == 0)
            return null;

        for (int i = 0; i < m_aimTransforms.Length; ++i)
        {
            if (m_aimTransforms[i].name == name)
            {
                return m_aimTransforms[i];
            }
        }

        return null;
    }
}
