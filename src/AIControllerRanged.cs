/*
 * Controls a bow or rifle AI: it equips the weapon and quiver from the item database, moves the
 * weapon model between holster and hand sockets, and spawns and fires arrows or bullets at the
 * opponent chosen by the ranged combat module. Equipment loads through the base class, after which
 * an OnAIEquipmentLoaded message lets an aim controller set up aim IK. Firing has two steps:
 * OnInstantiateProjectile puts a pooled arrow in the drawing hand, and OnFireProjectile waits for
 * the end of the frame, then fires that arrow or spawns a bullet toward a randomly scattered point
 * on the target.
 */
using System.Collections;
using UnityEngine;

public class AIControllerRanged : AIController
{
    /// <summary>
    /// Maps an opponent's attack clip ID to the hit animation ID used for the next hit; filled
    /// through OnSynchroniseWithOpponentAttack.
    /// </summary>
    [SerializeField]
    private AnimationSyncLookup m_attackToHitLookup;
    /// <summary>
    /// Scatter radius as a function of distance to the opponent; its value scales the random offset
    /// added to the aim point when firing.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_accuracy;

    /// <summary>
    /// When provided, changes the controller's projectile aiming behaviour: Instead of calculating real-time
    /// bow release vectors based on target position, it'll cache the firing position and pick aiming targets
    /// according to ascending aim required for the corresponding distance.
    /// </summary>
    [SerializeField]
    private AnimationCurve m_aimStrengthByDistance;

    /// <summary>
    /// Item database IDs resolved in EquipWeapon and EquipQuiver.
    /// </summary>
    [SerializeField]
    private int m_weaponItemID;
    [SerializeField]
    private int m_quiverItemID;
    /// <summary>
    /// When set, this pre-placed model is enabled and used instead of loading one from the item's
    /// model path; the quiver field works the same way.
    /// </summary>
    [SerializeField, ReadOnlyValue]
    private GameObject m_cachedWeaponModel;
    [SerializeField, ReadOnlyValue]
    private GameObject m_cachedQuiverModel;

    /// <summary>
    /// Define this in the inspector to override the rifle bullet.
    /// </summary>
    [SerializeField, ReadOnlyValue]
    private GameObject m_cachedBulletPrefab;
    /// <summary>
    /// Define this in the inspector to override the arrow projectile.
    /// </summary>
    [SerializeField, ReadOnlyValue]
    private GameObject m_cachedArrowPrefab;

    private EquipableItem m_weapon;
    private EquipableItem m_quiver;

    private Transform m_weaponModel;
    private Transform m_quiverModel;

    /// <summary>
    /// Projectile templates created by CombatUtils.InstantiateProjectile and destroyed in
    /// OnDestroy; arrows are spawned from one into the hand, bullets are spawned and fired in a
    /// single call.
    /// </summary>
    private CombatProjectile m_bulletProjectile;
    private CombatProjectile m_arrowProjectile;
    /// <summary>
    /// The arrow currently held; non-null means an arrow is drawn, which drives IsProjectileVisible
    /// and the HasArrowInHand parameter. Cleared when fired or cancelled.
    /// </summary>
    private PooledProjectile m_arrowInstance;

    private BowIK m_bowIK;
    /// <summary>
    /// Hit animation chosen by the last synced opponent attack, or -1 for none; consumed by
    /// OnHitByAttack. Its default is 0, so a hit before any sync or earlier hit plays HitID 0
    /// whatever its direction.
    /// </summary>
    private int m_syncedHitID;

    public override EquipableItem Weapon
    {
        get { return m_weapon; }
    }

    public override bool IsProjectileVisible
    {
        get { return m_arrowInstance != null; }
    }

    /// <summary>
    /// Fetched from the AI on every access and may be null, so each caller checks it.
    /// </summary>
    protected AIRangedCombatModule CombatElement
    {
        get { return this.AI.GetCustomElement<AIEnemyRangedCombatModule>(); }
    }

    /// <summary>
    /// Animator encoding: 1 for a rifle, 0 for a bow, any other type or no weapon.
    /// </summary>
    private int WeaponType
    {
        get
        {
            if (m_weapon != null)
                if (m_weapon.type == EquipableType.Rifle)
                    return 1;

            return 0;
        }
    }

    /// <summary>
    /// Set by OnDead; stops OnInstantiateProjectile from putting a new arrow in a dead character's
    /// hand.
    /// </summary>
    protected bool IsDead { get; set; }

    protected override void Awake()
    {
        base.Awake();
        IsDead = false;
    }

    private void OnDestroy()
    {
        CombatUtils.DestroyProjectile(m_arrowProjectile);
        CombatUtils.DestroyProjectile(m_bulletProjectile);
    }

    /// <summary>
    /// Runs after Awake has fetched the AI rig, so CombatElement can be resolved; the curve is
    /// passed even when null.
    /// </summary>
    private void Start()
    {
        if (CombatElement != null)
        {
            CombatElement.AimStrengthByDistance = m_aimStrengthByDistance;
        }
    }

    private void Update()
    {
        // The Animator is null until the base class or avatar creation supplies it, so parameters
        // are skipped until then.
        if (this.Animator != null)
        {
            // Combat state val
            this.Animator.SetBool("HasArrowInHand", m_arrowInstance != null);
            this.Animator.SetInteger("WeaponType", this.WeaponType);
            this.Animator.SetBool("IsQuiverEquipped", this.m_quiver != null);
        }
    }

    /// <summary>
    /// Assumes a weapon is equipped. Only bows get a held arrow, and only when an arrow template
    /// exists, no arrow is already held and the character is alive; the arrow is parented to the
    /// secondary hand socket at that socket's offsets.
    /// </summary>
    public void OnInstantiateProjectile()
    {
        if (m_weapon.type == EquipableType.Bow)
        {
            if (m_arrowProjectile != null)
            {
                if (m_arrowInstance == null && !IsDead)
                {
                    // Find bone transform by name from the Transform array field
                    Transform socket = this.FindWeaponSocket(m_weapon.secondaryHandSocket.name);

                    // Spawn a projectile instance from a static pool and configure its values
                    m_arrowInstance = m_arrowProjectile.Spawn();
                    m_arrowInstance.transform.SetParent(socket, false);
                    m_arrowInstance.transform.localPosition = m_weapon.secondaryHandSocket.positionOffset;
                    m_arrowInstance.transform.localRotation = Quaternion.Euler(m_weapon.secondaryHandSocket.rotationOffset);
                }
            }
        }
    }

    public void OnFireProjectile()
    {
        // Runs through a coroutine so the aim point and release happen after this frame's
        // animation and bone updates.
        StartCoroutine(this.OnFireProjectileInternal());
    }

    /// <summary>
    /// Returns the held arrow to its pool through Expire and forgets it, so a later
    /// OnInstantiateProjectile can spawn a new one.
    /// </summary>
    public override void OnCancelProjectile()
    {
        if (m_arrowInstance != null)
        {
            m_arrowInstance.Expire();
            m_arrowInstance = null;
        }
    }

    /// <summary>
    /// Only toggles visibility; the arrow stays held and still counts for IsProjectileVisible.
    /// </summary>
    public override void OnHideProjectile()
    {
        if (m_arrowInstance != null)
            m_arrowInstance.gameObject.SetActive(false);
    }

    public override void OnShowProjectile()
    {
        if (m_arrowInstance != null)
            m_arrowInstance.gameObject.SetActive(true);
    }

    private IEnumerator OnFireProjectileInternal()
    {
        // Give the state machine a chance to update bone control
        yield return new WaitForEndOfFrame();

        // We need our firing data to be ready when we move down here
        Vector3? aimTargetPosition = null;
        // Without a combat module or opponent, the destination stays null when passed to the
        // projectile.
        if (CombatElement != null && CombatElement.Opponent != null)
        {
            // Search for a hit marker bone in the character's transform hierarchy
            var aimTarget = CombatElement.Opponent.transform.Find("hit_marker");
            if (aimTarget == null)
                aimTarget = CombatElement.Opponent.transform;

            // The random point in the unit sphere is flattened onto the target's local X-Y plane,
            // turned into world space and scaled by the accuracy curve at the current distance. If
            // the curve gives 0.5 at distance 20, the aim point moves at most 0.5 units across the
            // target's local X-Y plane.
            Vector3 offset = Random.insideUnitSphere;
            offset.z = 0f;
            offset = aimTarget.TransformDirection(offset);
            aimTargetPosition = aimTarget.position + offset * m_accuracy.Evaluate(CombatElement.DistanceToOpponent);
        }

        if (m_weapon.type == EquipableType.Bow)
        {
            if (m_arrowInstance != null)
            {
                // Firing hands over the held arrow, so the reference is cleared and the next draw
                // spawns a fresh one.
                m_arrowProjectile.Fire(m_arrowInstance, this.Character,
                    destination: aimTargetPosition);
                m_arrowInstance = null;
            }
        }
        else if (m_weapon.type == EquipableType.Rifle)
        {
            if (m_bulletProjectile != null)
            {
                // Firing position
                Transform projectileOrigin = FindWeaponSocket(m_weapon.secondaryHandSocket.name);
                Vector3 projectilePosition = this.transform.position;
                if (projectileOrigin != null)
                {
                    projectilePosition = projectileOrigin.position +
                        projectileOrigin.TransformDirection(m_weapon.secondaryHandSocket.positionOffset);
                }

                m_bulletProjectile.SpawnAndFire(this.Character, projectilePosition,
                    destination: aimTargetPosition);
            }
        }
    }

    protected override void OnValidateOpponents()
    {
        if (CombatElement != null)
        {
            CombatElement.OnValidateOpponents();
        }
    }

    protected override void OnDead()
    {
        // Releases the bow string first, then marks death so no new arrow is drawn, then informs
        // the combat module.
        if (m_bowIK != null)
            m_bowIK.Release();

        IsDead = true;

        if (this.CombatElement != null)
            CombatElement.OnDead();
    }

    protected override void OnTakeWeaponFromMountSlot()
    {
        // Puts the model in the hand and enters combat stance; OnPutWeaponInMountSlot reverses
        // both.
        MoveWeaponModelInHandSlot();
        if (this.CombatElement != null)
            CombatElement.IsInCombatStance = true;
    }

    protected override void OnPutWeaponInMountSlot()
    {
        MoveWeaponModelInMountSlot();
        if (this.CombatElement != null)
            CombatElement.IsInCombatStance = false;
    }

    protected override void OnSynchroniseWithOpponentAttack(string clipID)
    {
        // Without a lookup the previous value stays, so OnHitByAttack falls back to
        // direction-based or default reactions.
        if (m_attackToHitLookup != null)
            m_syncedHitID = m_attackToHitLookup.Lookup(clipID);
    }

    public override void OnHitByAttack(AttackHitInfo hitInfo)
    {
        // The combat module is told about every hit, even those that play no animation below.
        if (CombatElement != null)
            CombatElement.OnHit(hitInfo.attacker);

        // Dodging or a non-staggering hit plays nothing but still clears the synced ID.
        if (this.Animator.GetBool("IsDodging") || !hitInfo.canStagger)
        {
            // Set no hit, otherwise we will play a hit the next time the character replenishes to idle state
            m_syncedHitID = -1;
            return;
        }

        if (m_syncedHitID >= 0)
        {
            this.Animator.SetInteger("HitID", m_syncedHitID);
            this.Animator.SetTrigger("Hit");
        }
        else
        {
            // The hit point is flattened to this character's height so only horizontal direction
            // counts. Straight ahead gives dot 1, at least 0.9, so HitID 0; from the right side
            // dot 0 and positive local x gives HitID 1, from the left HitID 2; from behind the dot
            // falls below -0.5 and no reaction plays.
            Vector3 hitPosLevelY = hitInfo.position;
            hitPosLevelY.y = this.transform.position.y;
            Vector3 dirFromTarget = hitPosLevelY - this.transform.position;
            float forwardHitDirectionDot = Vector3.Dot(dirFromTarget.normalized, this.transform.forward);

            if (forwardHitDirectionDot >= 0.9f)
            {
                // Hit from the dead front
                this.Animator.SetInteger("HitID", 0);
                this.Animator.SetTrigger("Hit");
            }
            else if (forwardHitDirectionDot >= -0.5f)
            {
                Vector3 hitInLocalSpace = this.transform.InverseTransformPoint(hitPosLevelY);
                this.Animator.SetInteger("HitID", Mathf.Sign(hitInLocalSpace.x) >= 0 ? 1 : 2);
                this.Animator.SetTrigger("Hit");
            }
        }

        // Cleared after every hit so a sync applies to one hit only.
        m_syncedHitID = -1;
    }

    public override bool OnStunBegin(Character attacker)
    {
        Animator.SetBool("IsStunned", true);
        return true;
    }

    public override void OnStunEnd()
    {
        Animator.SetBool("IsStunned", false);
    }

    public override bool OnSlowDownBegin(Character attacker, int percentage)
    {
        // Same mapping as the passive controller: 30 percent gives speed 0.7, and values are
        // clamped so speed stays between 0 and 1.
        Animator.speed = Mathf.Clamp(100 - percentage, 0, 100) / 100f;
        return true;
    }

    public override void OnSlowDownEnd()
    {
        Animator.speed = 1f;
    }

    public override bool OnKnockDownBegin(Character attacker, Vector3 awayFrom)
    {
        Animator.SetBool("KnockDown", true);
        return true;
    }

    public override void OnKnockDownEnd()
    {
        // NOTE: Since a knocked-down character will remain dead or alive indefinitely, we need to ensure
        // character lives before exiting the KnockDown animation
        if (this.Character.Health > 0)
            Animator.SetBool("KnockDown", false);
    }

    #region Animation Events

    /// <summary>
    /// Draw and release act only when the bow model carries a BowIK component.
    /// </summary>
    public void OnDrawBowStringBegin()
    {
        if (m_bowIK)
            m_bowIK.Draw();
    }

    public void OnDrawBowStringEnd()
    {
        if (m_bowIK)
            m_bowIK.Release();
    }

    /// <summary>
    /// Called by the base class once sockets and the Animator are ready. EquipWeapon must run
    /// before MoveWeaponModelInMountSlot, which needs m_weapon and m_weaponModel, so the weapon
    /// starts holstered; DontRequireReceiver lets characters without an aim controller load without
    /// error.
    /// </summary>
    protected override void OnLoadEquipment()
    {
        this.EquipWeapon();
        this.EquipQuiver();
        this.MoveWeaponModelInMountSlot();

        // Post message for AIAimController
        this.SendMessage("OnAIEquipmentLoaded", SendMessageOptions.DontRequireReceiver);
    }

    public override void OnAssistanceRequested(GameObject opponent)
    {
        // Forwards the opponent to the combat module when one is present.
        if (this.CombatElement != null)
            this.CombatElement.OnAssistanceRequested(opponent);
    }

    #endregion// Animation Events

    /// <summary>
    /// Only bows and rifles get a model; other types leave m_weaponModel unset. A newly
    /// instantiated model is not parented here; MoveWeaponModelInMountSlot places it afterwards.
    /// </summary>
    private void EquipWeapon()
    {
        m_weapon = ItemDatabase.GetEquipable(m_weaponItemID);
        if (m_weapon != null)
        {
            if (m_weapon.type == EquipableType.Bow || m_weapon.type == EquipableType.Rifle)
            {
                if (m_cachedWeaponModel != null)
                {
                    m_cachedWeaponModel.SetActive(true);
                    m_weaponModel = m_cachedWeaponModel.transform;
                }
                else
                {
                    GameObject weaponPrefab = this.LoadItemModel(m_weapon);
                    if (weaponPrefab != null)
                    {
                        GameObject weaponInstance = Object.Instantiate(weaponPrefab);

                        m_weaponModel = weaponInstance.transform;
                    }
                }

                // The inspector bullet prefab takes precedence over the item's projectile path.
                if (m_weapon.type == EquipableType.Rifle)
                {
                    // Look up or load custom projectile model
                    GameObject bulletPrefab = m_cachedBulletPrefab;
                    if (bulletPrefab == null)
                        bulletPrefab = LoadItemProjectilePrefab(m_weapon);

                    // Intantiate projectile and cache it on the weapon controller
                    m_bulletProjectile = CombatUtils.InstantiateProjectile(bulletPrefab);
                }

                if (m_weapon.type == EquipableType.Bow)
                {
                    // The bow's IK goal is the secondary hand socket with its offsets, which
                    // OnDrawBowStringBegin and OnDrawBowStringEnd then use.
                    m_bowIK = m_weaponModel.GetComponent<BowIK>();
                    if (m_bowIK != null)
                    {
                        Transform handTransform = FindWeaponSocket(m_weapon.secondaryHandSocket.name);
                        m_bowIK.SetIKGoal(handTransform, m_weapon.secondaryHandSocket.positionOffset,
                            Quaternion.Euler(m_weapon.secondaryHandSocket.rotationOffset));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only an item of type Quiver is used; its model goes on the holster socket, and it supplies
    /// the arrow template, with the inspector arrow prefab taking precedence over the quiver's
    /// projectile path.
    /// </summary>
    private void EquipQuiver()
    {
        m_quiver = ItemDatabase.GetEquipable(m_quiverItemID);
        if (m_quiver != null)
        {
            if (m_quiver.type == EquipableType.Quiver)
            {
                if (m_cachedQuiverModel != null)
                {
                    m_cachedQuiverModel.SetActive(true);
                    m_quiverModel = m_cachedQuiverModel.transform;
                }
                else
                {
                    GameObject quiverPrefab = this.LoadItemModel(m_quiver);
                    if (quiverPrefab != null)
                    {
                        GameObject quiverInstance = Object.Instantiate(quiverPrefab);

                        m_quiverModel = quiverInstance.transform;
                    }
                }

                if (m_quiverModel != null)
                {
                    Transform backTransform = this.FindWeaponSocket(m_quiver.primaryHolsterSocket.name);
                    if (backTransform != null)
                    {
                        m_quiverModel.SetParent(backTransform);
                        m_quiverModel.localPosition = m_quiver.primaryHolsterSocket.positionOffset;
                        m_quiverModel.localEulerAngles = m_quiver.primaryHolsterSocket.rotationOffset;
                    }
                }

                GameObject arrowPrefab = m_cachedArrowPrefab;
                if (arrowPrefab == null)
                {
                    arrowPrefab = this.LoadItemProjectilePrefab(m_quiver);
                }

                // The arrow template is created even when no quiver model was found or placed.
                m_arrowProjectile = CombatUtils.InstantiateProjectile(arrowPrefab);
            }
        }
    }

    /// <summary>
    /// We should already know if this character is using a rifle or bow before we call this
    /// </summary>
    private void MoveWeaponModelInMountSlot()
    {
        // Does nothing when the weapon, its model or the holster socket is missing; otherwise
        // reparents the model with the holster offsets.
        if (m_weapon != null && m_weaponModel != null)
        {
            Transform back = FindWeaponSocket(m_weapon.primaryHolsterSocket.name);
            if (back != null)
            {
                m_weaponModel.SetParent(back);
                m_weaponModel.localPosition = m_weapon.primaryHolsterSocket.positionOffset;
                m_weaponModel.localEulerAngles = m_weapon.primaryHolsterSocket.rotationOffset;
            }
        }
    }

    private void MoveWeaponModelInHandSlot()
    {
        // Mirror of MoveWeaponModelInMountSlot using the primary hand socket and its offsets.
        if (m_weapon != null && m_weaponModel != null)
        {
            Transform hand = FindWeaponSocket(m_weapon.primaryHandSocket.name);
            if (hand != null)
            {
                m_weaponModel.SetParent(hand);
                m_weaponModel.localPosition = m_weapon.primaryHandSocket.positionOffset;
                m_weaponModel.localEulerAngles = m_weapon.primaryHandSocket.rotationOffset;
            }
        }
    }
}
