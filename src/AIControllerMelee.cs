/*
 * Drives a sword-and-shield AI character: it loads a one-handed melee sword and a shield when
 * equipment loads, moves both models between holster and hand sockets through the mount-slot
 * overrides, and forwards combat events to the melee combat module. Animation event handlers
 * switch sword collision and the character's blocking flag on and off. Each opponent attack clip
 * is mapped to a hit reaction ID, kept for the next hit, and to a block ID passed to the module's
 * block coroutine. Hit, stun, slowdown and knockdown handling matches AIControllerMagic, while the
 * projectile hooks are empty.
 */
using UnityEngine;

public class AIControllerMelee : AIController
{
	public override EquipableItem Weapon
	{
		get
		{
			return m_sword;
		}
	}

	public EquipableItem Shield
	{
		get
		{
			return m_shield;
		}
	}

	public override bool IsProjectileVisible
	{
		get
		{
			// Always false, and the three projectile hooks below do nothing.
			return false;
		}
	}

	/// <summary>
	/// Looked up from the AI on every read; null when the AI has no melee combat module, so each
	/// caller checks it.
	/// </summary>
	protected AIMeleeCombatModule CombatElement
	{
		get
		{
			return this.AI.GetCustomElement<AIMeleeCombatModule>();
		}
	}

	/// <summary>
	/// Maps an opponent's attack clip ID to a hit reaction ID; -1 for unknown clips.
	/// </summary>
	[SerializeField] private AnimationSyncLookup m_attackToHitLookup;
	/// <summary>
	/// Maps an opponent's attack clip ID to a block ID handed to the module's block coroutine; -1
	/// for unknown clips.
	/// </summary>
	[SerializeField] private AnimationSyncLookup m_attackToBlockLookup;
	/// <summary>
	/// Rejected unless it is a one-handed melee weapon that is not dual-wield.
	/// </summary>
	[SerializeField, MinValue(0)] private int m_swordItemID;
	[SerializeField, MinValue(0)] private int m_shieldItemID;
	/// <summary>
	/// When set, this existing model is activated and used instead of instantiating the item's
	/// prefab; the shield cache below works the same way.
	/// </summary>
	[SerializeField, ReadOnlyValue] private GameObject m_cachedSwordModel;
	[ReadOnlyValue, SerializeField] private GameObject m_cachedShieldModel;

	private EquipableItem m_sword;
	private EquipableItem m_shield;
	private Transform m_swordModel;
	private Transform m_shieldModel;
	/// <summary>
	/// Hit reaction chosen from the opponent's attack clip; -1 means none, and it is reset after
	/// every hit.
	/// </summary>
	private int m_syncedHitID;

	protected override void OnValidateOpponents()
	{
		if(this.CombatElement != null)
		{
			this.CombatElement.OnValidateOpponents();
		}
	}

	protected override void OnDead()
	{
		if(this.CombatElement != null)
		{
			this.CombatElement.OnDead();
		}
	}

	public override void OnCancelProjectile()
	{
	}

	public override void OnHideProjectile()
	{
	}

	public override void OnShowProjectile()
	{
	}

	protected override void OnTakeWeaponFromMountSlot()
	{		
		this.MoveWeaponModelInHandSlot();
		this.MoveShieldModelInHandSlot();

		if(this.CombatElement != null)
		{
			this.CombatElement.IsInCombatStance = true;
		}
	}

	protected override void OnPutWeaponInMountSlot()
	{	
		this.MoveWeaponModelInMountSlot();
		this.MoveShieldModelInMountSlot();

		if(this.CombatElement != null)
		{
			this.CombatElement.IsInCombatStance = false;
		}
	}

	/*-*-* Animation events *-*-*/

	private void OnEnableSwordCollision(int sword)
	{
		// Only the values 1 and 3 act on this sword; other values such as 0 or 2 are ignored.
		var attackSword = sword == 1 || sword == 3;

		if(m_swordModel != null && attackSword)
		{
			// Collision is switched through a SwordStatus component on the model; a model without
			// one is left alone.
			var st = m_swordModel.GetComponent<SwordStatus>();

			if(st != null)
			{
				st.OnEnableCollision();
			}
		}
	}

	private void OnDisableSwordCollision(int sword)
	{
		var attackSword = sword == 1 || sword == 3;

		if(m_swordModel != null && attackSword)
		{
			var st = m_swordModel.GetComponent<SwordStatus>();

			if(st != null)
			{
				st.OnDisableCollision();
			}
		}
	}

	private void OnBlockingStart()
	{
		if(this.CombatElement != null)
		{
			this.CombatElement.OnBlocking();
		}

		// The module is notified before the character is marked as blocking.
		this.Character.IsBlocking = true;
	}

	private void OnBlockingEnd()
	{	
		// Only clears the flag; the combat module is not notified when blocking ends.
		this.Character.IsBlocking = false;		
	}

	private void OnAttackStart(string clipID)
	{
		if(this.CombatElement != null)
		{
			this.CombatElement.OnAttackStart(clipID);
		}
	}

	protected override void OnSynchroniseWithOpponentAttack(string clipID)
	{
		if(m_attackToHitLookup != null)
		{
			m_syncedHitID = m_attackToHitLookup.Lookup(clipID, -1);
		}

		if(this.CombatElement != null)
		{
			// Runs the module's block attempt as a coroutine on this component, with -1 for clips
			// not in the block lookup.
			StartCoroutine(this.CombatElement.OnAttemptBlock(m_attackToBlockLookup.Lookup(clipID, -1)));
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
				// for zero.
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
		// A percentage of 30 gives speed 0.7; over 100 clamps to 0 and a negative value clamps to
		// normal speed.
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
		// Both items are equipped before their models are holstered, and the message follows once
		// all four steps finish.
		this.EquipSword();
		this.EquipShield();
		this.MoveWeaponModelInMountSlot();
		this.MoveShieldModelInMountSlot();
		this.SendMessage("OnAIEquipmentLoaded", SendMessageOptions.DontRequireReceiver);
	}

	public override void OnAssistanceRequested(GameObject opponent)
	{
		if(this.CombatElement != null)
		{
			this.CombatElement.OnAssistanceRequested(opponent);
		}
	}

	private void EquipSword()
	{
		m_sword = ItemDatabase.GetEquipable(m_swordItemID);

		// A rejected item still leaves m_sword assigned, but no model is loaded, so the move
		// methods do nothing.
		if(m_sword == null || m_sword.IsMeleeWeapon == false || m_sword.dualWield == true || m_sword.twoHanded == true)
		{
			return;
		}
		
		//*-*-* Load sword model *-*-*//

		if(m_cachedSwordModel != null)
		{
			m_cachedSwordModel.SetActive(true);
			m_swordModel = m_cachedSwordModel.transform;
		}
		else
		{
			var swordPrefab = this.LoadItemModel(m_sword);
			
			if(swordPrefab != null)
			{
				m_swordModel = Object.Instantiate<GameObject>(swordPrefab).transform;
			}
		}

		//*-*-* Sword loaded and attacker assigned? *-*-*//

		if(m_swordModel != null)
		{
			// The SwordStatus is told this character is the attacker, for cached and newly
			// instantiated models alike.
			var swordStatus = m_swordModel.GetComponent<SwordStatus>();

			if(swordStatus != null)
			{				
				swordStatus.SetAttacker(this.Character);
			}
		}
	}

	private void EquipShield()
	{
		m_shield = ItemDatabase.GetEquipable(m_shieldItemID);

		// Anything other than a shield loads no model, so the shield move methods do nothing.
		if(m_shield == null || m_shield.type != EquipableType.Shield)
		{
			return;
		}

		//*-*-* Load shield model *-*-*//

		if(m_cachedShieldModel != null)
		{
			m_cachedShieldModel.SetActive(true);
			m_shieldModel = m_cachedShieldModel.transform;
		}
		else
		{
			var shieldPrefab = this.LoadItemModel(m_shield);
			
			if(shieldPrefab != null)
			{
				m_shieldModel = Object.Instantiate<GameObject>(shieldPrefab).transform;
			}
		}
	}

	private void MoveWeaponModelInMountSlot()
	{
		// The socket is looked up only when a sword exists, and nothing moves if either the model
		// or the socket is missing.
		var mountSocket = m_sword != null ? this.FindWeaponSocket(m_sword.primaryHolsterSocket.name) : null;
		
		if(m_swordModel != null && mountSocket != null)
		{
			m_swordModel.SetParent(mountSocket);
			m_swordModel.localPosition = m_sword.primaryHolsterSocket.positionOffset;
			m_swordModel.localEulerAngles = m_sword.primaryHolsterSocket.rotationOffset;
		}
	}

	private void MoveWeaponModelInHandSlot()
	{
		var socket = m_sword != null ? this.FindWeaponSocket(m_sword.primaryHandSocket.name) : null;

		if(m_swordModel != null && socket != null)
		{				
			m_swordModel.SetParent(socket);
			m_swordModel.localPosition = m_sword.primaryHandSocket.positionOffset;
			m_swordModel.localEulerAngles = m_sword.primaryHandSocket.rotationOffset;
		}
	}

	private void MoveShieldModelInMountSlot()
	{
		// The socket is looked up only when a shield exists, and nothing moves if either the model
		// or the socket is missing.
		var mountSocket = m_shield != null ? this.FindWeaponSocket(m_shield.primaryHolsterSocket.name) : null;
		
		if(m_shieldModel != null && mountSocket != null)
		{			
			m_shieldModel.SetParent(mountSocket);
			m_shieldModel.localPosition = m_shield.primaryHolsterSocket.positionOffset;
			m_shieldModel.localEulerAngles = m_shield.primaryHolsterSocket.rotationOffset;
		}
	}

	private void MoveShieldModelInHandSlot()
	{
		var socket = m_shield != null ? this.FindWeaponSocket(m_shield.primaryHandSocket.name) : null;
		
		if(m_shieldModel != null && socket != null)
		{
			m_shieldModel.SetParent(socket);
			m_shieldModel.localPosition = m_shield.primaryHandSocket.positionOffset;
			m_shieldModel.localEulerAngles = m_shield.primaryHandSocket.rotationOffset;
		}
	}
}
