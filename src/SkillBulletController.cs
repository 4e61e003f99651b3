// Base script for a simple raycast projectile.

using UnityEngine;
using System.Linq;

/// <summary>
/// Projectile whose hit is resolved by a sphere cast when it is fired. The owner sets the attacker
/// and destination. OnFired casts and reports hits through Collided or CollidedAll. OnExpired
/// clears the attacker and raises Destroyed.
/// </summary>
public class SkillBulletController : MonoBehaviour, IAttackStatus, IBulletProjectile
{
	/// <summary>
	/// Hit data handed to listeners. gameObject is the struck character's root when a hitbox of
	/// someone other than the attacker was hit, else the collider's own object.
	/// </summary>
	public struct HitInfo
	{
		public GameObject gameObject;
		public Vector3 point;
		public Vector3 normal;
	}
	
	public delegate void CollisionDelegate(SkillBulletController projectileController, HitInfo hit);
	public delegate void CollisionAllDelegate(SkillBulletController projectileController, HitInfo[] hits);
	
	public event CollisionDelegate Collided;
	public event CollisionAllDelegate CollidedAll;
	public event UnityEngine.Events.UnityAction<SkillBulletController> Destroyed;
	[SerializeField]
	private GameObject m_spawnHitEffectPrefab;
	[SerializeField]
	private LayerMask m_collisionMask;
	[SerializeField]
	private float m_range;
	[SerializeField]
	private float m_collisionRadius;
	[SerializeField]
	private float m_raycastOffset;
	/// <summary>
	/// When set, every hit along the cast is reported together through CollidedAll; otherwise only
	/// the first hit is reported, through Collided.
	/// </summary>
	[SerializeField]
	private bool m_penetrate;

	private Character m_attacker;
	private Vector3	m_destination;
	private CombatVisualEffect m_spawnHitEffect;
	
	private void Awake()
	{
		m_spawnHitEffect = CombatUtils.InstantiateVisualEffect(m_spawnHitEffectPrefab);
	}

	private void OnDestroy ()
	{
		CombatUtils.DestroyVisualEffect(m_spawnHitEffect);
	}

	public void SetAttacker(Character attacker)
	{
		m_attacker = attacker;
	}

	/// <summary>
	/// Turns the projectile to face the target, so its forward axis, used for the start offset,
	/// points at it.
	/// </summary>
	public void SetDestination(Vector3 destination)
	{
		transform.LookAt (destination);
		m_destination = destination;
	}
	
	public void OnRestored()
	{
		
	}
	
	public void OnExpired()
	{
		m_attacker = null;
		if(Destroyed != null)
		{
			Destroyed (this);
		}
	}

	public void OnFired()
	{
		// Without an attacker nothing is cast and no spawn effect plays, as happens after
		// OnExpired has cleared it.
		if(m_attacker == null)
		{
			return;
		}
		Vector3 startPosition = transform.position + (transform.forward * m_raycastOffset);
		// The start keeps the projectile's own height. The cast direction is taken from the
		// projectile's position, not from this offset start.
		startPosition.y = transform.position.y;
		
		if(m_penetrate)
		{
			// Hits are sorted nearest first by distance from the projectile, so listeners receive
			// them in the order they lie along the path.
			RaycastHit[] hits = Physics.SphereCastAll(startPosition, m_collisionRadius, (m_destination - transform.position).normalized, m_range, m_collisionMask)
				.OrderBy(h => Vector3.SqrMagnitude(transform.position - h.point))
					.ToArray();
			
			if(hits != null && hits.Length > 0)
			{
				HitInfo[] hitInfos = new HitInfo[hits.Length];
				for (int i = 0; i < hits.Length; i++)
				{
					CharacterHitbox hitbox = hits[i].collider.GetComponent<CharacterHitbox>();
					hitInfos[i].point = hits[i].point;
					hitInfos[i].normal = hits[i].normal;
					
					// The attacker's own hitbox is not mapped to its root, so a self hit is
					// reported as the raw collider object.
					if(hitbox != null && m_attacker != null && hitbox.Character != m_attacker)
					{
						hitInfos[i].gameObject = hitbox.Root;
					}
					else
					{
						hitInfos[i].gameObject = hits[i].collider.gameObject;
					}
				}
				RaiseCollidedEvent(hitInfos);
			}
		}
		else
		{
			RaycastHit hit;
			if(Physics.SphereCast(startPosition, m_collisionRadius, (m_destination - transform.position).normalized, out hit, m_range, m_collisionMask))
			{
				CharacterHitbox hitbox = hit.collider.GetComponent<CharacterHitbox>();
				HitInfo hitInfo;
				hitInfo.point = hit.point;
				hitInfo.normal = hit.normal;
				
				if(hitbox != null && m_attacker != null && hitbox.Character != m_attacker)
				{
					hitInfo.gameObject = hitbox.Root;
				}
				else
				{
					hitInfo.gameObject = hit.collider.gameObject;
				}
				RaiseCollidedEvent(hitInfo);
			}
		}

		Debug.DrawRay (startPosition, ((m_destination - transform.position).normalized * m_range), Color.white, 0.5f);

		// The spawn effect plays on every fire that has an attacker, whether or not anything was
		// hit.
		m_spawnHitEffect.Play(transform.position, transform.rotation);
	}
	
	private void RaiseCollidedEvent(HitInfo[] hits)
	{
		if(CollidedAll != null)
		{
			CollidedAll(this, hits);
		}
	}
	
	private void RaiseCollidedEvent(HitInfo hit)
	{
		if(Collided != null)
		{
			Collided(this, hit);
		}
	}
}
