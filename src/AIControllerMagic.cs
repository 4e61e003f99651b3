/*
 * Drives a spell-casting AI character: it loads a staff or spell book and its projectile source
 * when equipment loads, moves the weapon model between holster and hand sockets through the
 * mount-slot overrides, and forwards combat events to the magic combat module. Projectiles take
 * one of two paths. With a passive weapon, OnInstantiateProjectile places a held projectile in the
 * secondary hand, which a later fire releases. Otherwise a new projectile is spawned and fired at
 * the hand socket. Hits, stuns, slowdowns and knockdowns become animator parameters, and a hit
 * reaction synced to the opponent's attack clip takes priority over one derived from the hit's
 * direction.
 */
using UnityEngine;
using System.Collections;

public class AIControllerMagic : AIController
{
	public override EquipableItem Weapon
	{
		get
		{
			return m_weapon;
		}
	}

	public override bool IsProjectileVisible
	{
		get
		{
			return m_projectileInstance != null;
		}
	}

	/// <summary>
	/// Looked up from the AI on every read, so each guarded use does its own lookup; it is null
	/// when the AI has no magic combat module, which is why every caller checks it.
	/// </summary>
	protected AIMagicCombatModule CombatElement
	{
		get
		{
			return this.AI.GetCustomElement<AIMagicCombatModule>();
		}
	}

	/// <summary>
	/// Maps an opponent's attack clip ID to a hit reaction ID, with -1 as the fallback for unknown
	/// clips.
	/// </summary>
	[SerializeField] private AnimationSyncLookup m_attackToHitLookup;
	/// <summary>
	/// Evaluated at the distance to the opponent; the result scales a random offset around the aim
	/// point, so larger values mean wider misses.
	/// </summary>
	[SerializeField] private AnimationCurve m_accuracy;
	[SerializeField] private AnimationCurve m_aimStrengthByDistance;
	/// <summary>
	/// Looked up in ItemDatabase when equipment loads; only staffs and spell books get a model and
	/// projectile.
	/// </summary>
	[SerializeField] private int m_weaponItemID;
	/// <summary>
	/// When set, this existing model is activated and used instead of instantiating the item's
	/// prefab.
	/// </summary>
	[SerializeField, ReadOnlyValue] private GameObject m_cachedWeaponModel;
	/// <summary>
	/// When set, used instead of the item's own projectile prefab to create m_weaponProjectile.
	/// </summary>
	[ReadOnlyValue, SerializeField] private GameObject m_cachedProjectilePrefab;

	private EquipableItem m_weapon;
	private Transform m_weaponModel;
	private CombatProjectile m_weaponProjectile;
	/// <summary>
	/// Projectile currently held in the hand; null when none is held, which both allows a new spawn
	/// and tells the fire coroutine which path to take.
	/// </summary>
	private PooledProjectile m_projectileInstance;
	/// <summary>
	/// Hit reaction chosen from the opponent's attack clip; -1 means none, and it is reset after
	/// every hit.
	/// </summary>
	private int m_syncedHitID;
	protected bool IsDead
	{
		get;
		set;
	}

	protected override void Awake()
	{
		base.Awake();
		this.IsDead = false;

		if(this.CombatElement != null)
		{
			this.CombatElement.AimStrengthByDistance = m_aimStrengthByDistance;
		}
	}

	private void OnDestroy()
	{
		CombatUtils.DestroyProjectile(m_weaponProjectile);
	}

	private void Update()
	{
		if(this.Animator != null && m_weapon != null)
		{
			// Copies the weapon's passive flag into the animator every frame so animations can
			// branch on it.
			this.Animator.SetBool("IsWeaponPassive", m_weapon.isPassive);
		}
	}

	public void OnInstantiateProjectile()
	{
		// Only one held projectile at a time: a call while one is held does nothing.
		if(m_weapon != null && m_weapon.isPassive && m_projectileInstance == null && m_weaponProjectile != null)
		{
			var handSocket = this.FindWeaponSocket(m_weapon.secondaryHandSocket.name);
			m_projectileInstance = m_weaponProjectile.Spawn();
			// Parenting with worldPositionStays false makes the offsets below relative to the hand
			// socket.
			m_projectileInstance.transform.SetParent(handSocket, false);
			m_projectileInstance.transform.localPosition = m_weapon.secondaryHandSocket.positionOffset;
			m_projectileInstance.transform.localRotation = Quaternion.Euler(m_weapon.secondaryHandSocket.rotationOffset);
		}
	}

	public void OnFireProjectile()
	{
		// Firing is deferred to a coroutine so aiming happens at the end of the frame.
		StartCoroutine(this.OnFireProjectileInternal());
	}

	public override void OnCancelProjectile()
	{
		if(m_projectileInstance != null)
		{
			m_projectileInstance.Expire();
			// Clearing the reference lets OnInstantiateProjectile spawn a new one later.
			m_projectileInstance = null;
		}
	}

	public override void OnHideProjectile()
	{
		if(m_projectileInstance != null)
		{
			// Only hides it; the reference is kept so it can be shown again or fired.
			m_projectileInstance.gameObject.SetActive(false);
		}
	}

	public override void OnShowProjectile()
	{
		if(m_projectileInstance != null)
		{
			m_projectileInstance.gameObject.SetActive(true);
		}
	}

	private IEnumerator OnFireProjectileInternal()
	{
		// Resumes after the frame is rendered, so the positions read below include this frame's
		// movement.
		yield return new WaitForEndOfFrame();

		// Stays null without a combat module or opponent, and the projectile is then fired with no
		// aim target.
		Vector3? aimTargetPosition = null;

		if(this.CombatElement != null && this.CombatElement.Opponent != null)
		{
			// Prefers a child named "hit_marker", falling back to the opponent's root transform.
			var aimTarget = this.CombatElement.Opponent.transform.Find("hit_marker");
			
			if(aimTarget == null)
			{
				aimTarget = this.CombatElement.Opponent.transform;
			}

			var offset = Random.insideUnitSphere;
			// Zeroing z keeps the scatter in the target's local x-y plane; with the accuracy curve
			// giving 0.5 at the current distance, the aim point lands up to 0.5 units from the
			// marker.
			offset.z = 0f;
			offset = aimTarget.TransformDirection(offset);
			aimTargetPosition = aimTarget.position + (offset * m_accuracy.Evaluate(this.CombatElement.DistanceToOpponent));
		}

		if(m_projectileInstance != null)
		{
			// The held projectile is released and the reference cleared so another can be spawned.
			m_weaponProjectile.Fire(m_projectileInstance, this.Character, null, null, aimTargetPosition);
			m_projectileInstance = null;
		}
		else if(m_weaponProjectile != null)
		{
			// With no held projectile, spawns at the secondary hand socket plus its offset, or at
			// the character's own position if that socket is not found.
			var projectileOrigin = this.FindWeaponSocket(m_weapon.secondaryHandSocket.name);
			var projectilePosition = this.transform.position;

			if(projectileOrigin != null)
			{
				projectilePosition = projectileOrigin.position + projectileOrigin.TransformDirection(m_weapon.secondaryHandSocket.positionOffset);
			}

			m_weaponProjectile.SpawnAndFire(this.Character, projectilePosition, null, aimTargetPosition);
		}
	}
	
	protected override void OnValidateOpponents()
	{
		if(this.CombatElement != null)
		{
			this.CombatElement.OnValidateOpponents();
		}
	}

	protected override void OnDead()
	{
		this.IsDead = true;

		if(this.CombatElement != null)
		{
			this.CombatElement.OnDead();
		}
	}

	protected override void OnTakeWeaponFromMountSlot()
	{
		this.MoveWeaponModelInHandSlot();

		if(this.CombatElement != null)
		{
			this.CombatElement.IsInCombatStance = true;
		}
	}

	protected override void OnPutWeaponInMountSlot()
	{
		this.MoveWeaponModelInMountSlot();

		if(this.CombatElement != null)
		{
			this.CombatElement.IsInCombatStance = false;
		}
	}

	protected override void OnSynchroniseWithOpponentAttack(string clipID)
	{
		if(m_attackToHitLookup != null)
		{
			// Kept until the next hit consumes it.
			m_syncedHitID = m_attackToHitLookup.Lookup(clipID, -1);
		}
	}

	public override void OnHitByAttack(AttackHitInfo hitInfo)
	{
		if(this.CombatElement != null)
		{
			//*-*-* Notify comabt element *-*-*//

			this.CombatElement.OnHit(hitInfo.attacker);
		}

		var isDodging = this.Animator.GetBool("IsDodging");

		// A dodge or a hit that cannot stagger plays no reaction and drops any synced ID.
		if(isDodging == true || hitInfo.canStagger == false)
		{
			m_syncedHitID = -1;
		}
		else if(m_syncedHitID >= 0)
		{
			// A reaction synced to the opponent's attack clip wins over the direction-based one.
			this.Animator.SetInteger("HitID", m_syncedHitID);
			this.Animator.SetTrigger("Hit");
		}
		else
		{
			//*-*-* Position on the same height? *-*-*//

			var hitPosition = hitInfo.position;
			// Flattening the hit point to this character's height makes the direction horizontal.
			hitPosition.y = this.transform.position.y;

			//*-*-* Calculate direction *-*-*//

			var direction = (hitPosition - this.transform.position);
			// A hit straight ahead gives 1 (front reaction, ID 0), one directly beside gives 0
			// (side reaction), and one behind gives -1, below -0.5, so no reaction plays.
			var directionDot = Vector3.Dot(direction.normalized, this.transform.forward);

			if(directionDot >= 0.9f)
			{
				//*-*-* Front hit *-*-*//

				this.Animator.SetInteger("HitID", 0);
				this.Animator.SetTrigger("Hit");
			}
			else if(directionDot >= -0.5f)
			{
				//*-*-* Side hit (it's bad angle for a back hit!) *-*-*//

				var hitLocalPosition = this.transform.InverseTransformPoint(hitPosition);
				// Positive local x (right side) gives ID 1, negative gives 2; Mathf.Sign returns 1
				// for zero, so a dead-centre point counts as right.
				this.Animator.SetInteger("HitID", Mathf.Sign(hitLocalPosition.x) >= 0f ? 1 : 2);
				this.Animator.SetTrigger("Hit");
			}
		}

		// Reset on every path so a synced ID applies to one hit only.
		m_syncedHitID = -1;
	}

	public override bool OnStunBegin(Character attacker)
	{
		this.Animator.SetBool("IsStunned", true);
		return true;
	}

	public override void OnStunEnd()
	{
		this.Animator.SetBool("IsStunned", false);
	}

	public override bool OnSlowDownBegin(Character attacker, int percentage)
	{
		// A percentage of 30 gives speed 0.7; over 100 clamps to 0, freezing the animator, and a
		// negative value clamps to normal speed.
		this.Animator.speed = Mathf.Clamp(100.0f - percentage, 0.0f, 100.0f) / 100.0f;
		return true;
	}

	public override void OnSlowDownEnd()
	{
		this.Animator.speed = 1.0f;
	}

	public override bool OnKnockDownBegin(Character attacker, Vector3 awayFrom)
	{
		this.Animator.SetBool("KnockDown", true);
		return true;
	}

	public override void OnKnockDownEnd()
	{
		// KnockDown stays set when health is zero or less, so a dead character stays down.
		if(this.Character.Health > 0)
		{
			this.Animator.SetBool("KnockDown", false);
		}
	}

	protected override void OnLoadEquipment()
	{		
		// The weapon must be equipped before its model can be holstered, and listeners are
		// notified only after both steps.
		this.EquipWeapon();
		this.MoveWeaponModelInMountSlot();
		this.SendMessage("OnAIEquipmentLoaded", SendMessageOptions.DontRequireReceiver);
	}

	public override void OnAssistanceRequested(GameObject opponent)
	{
		if(this.CombatElement != null)
		{
			this.CombatElement.OnAssistanceRequested(opponent);
		}
	}

	private void EquipWeapon()
	{
		m_weapon = ItemDatabase.GetEquipable(m_weaponItemID);

		// A wrong type still leaves m_weapon assigned, but with no model or projectile source the
		// move and spawn methods do nothing.
		if(m_weapon == null || (m_weapon.type != EquipableType.Staff && m_weapon.type != EquipableType.SpellBook))
		{
			return;
		}

		//*-*-* Load weapon model *-*-*//

		if(m_cachedWeaponModel != null)
		{
			m_cachedWeaponModel.SetActive(true);
			m_weaponModel = m_cachedWeaponModel.transform;
		}
		else
		{
			var weaponPrefab = this.LoadItemModel(m_weapon);

			if(weaponPrefab != null)
			{
				m_weaponModel = Object.Instantiate<GameObject>(weaponPrefab).transform;
			}
		}

		// The projectile source is created even when no model was found.
		if(m_cachedProjectilePrefab != null)
		{
			m_weaponProjectile = CombatUtils.InstantiateProjectile(m_cachedProjectilePrefab);
		}
		else
		{
			m_weaponProjectile = CombatUtils.InstantiateProjectile(this.LoadItemProjectilePrefab(m_weapon));
		}
	}

	private void MoveWeaponModelInMountSlot()
	{
		if(m_weapon != null && m_weaponModel != null)
		{
			var mountSocket = this.FindWeaponSocket(m_weapon.primaryHolsterSocket.name);

			// If the holster socket is missing, the model stays where it is.
			if(mountSocket != null)
			{
				m_weaponModel.SetParent(mountSocket);
				m_weaponModel.localPosition = m_weapon.primaryHolsterSocket.positionOffset;
				m_weaponModel.localEulerAngles = m_weapon.primaryHolsterSocket.rotationOffset;
			}
		}
	}

	private void MoveWeaponModelInHandSlot()
	{
		if(m_weapon != null && m_weaponModel != null)
		{
			var handSocket = this.FindWeaponSocket(m_weapon.primaryHandSocket.name);

			if(handSocket != null)
			{
				m_weaponModel.SetParent(handSocket);
				m_weaponModel.localPosition = m_weapon.primaryHandSocket.positionOffset;
				m_weaponModel.localEulerAngles = m_weapon.primaryHandSocket.rotationOffset;
			}
		}
	}
}
