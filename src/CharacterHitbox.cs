using UnityEngine;

/// <summary>
/// Controls the hit detection system for a single 'attackable' element of a character. Characters may have several
/// instances of this script per character.
/// </summary>
public class CharacterHitbox : MonoBehaviour
{
	[SerializeField]
	private GameObject m_root;

	private Collider m_collider;

	public GameObject Root => m_root;
	public Character Character { get; private set; }
	public BlockStatus BlockStatus { get; set; }

	private void Awake()
	{
		// Character is null when m_root is unset, and OnHit then dereferences it, so a root with a
		// Character must be assigned.
		Character = m_root != null ? m_root.GetComponent<Character>() : null;
		m_collider = GetComponent<Collider>();
		BlockStatus = GetComponent<BlockStatus>();
	}

	/// <summary>
	/// Enables or disables this hitbox.
	/// </summary>
	/// <param name="active">True to activate the hitbox. False to deactivate it.</param>
	public void SetActive(bool active)
	{
		m_collider.enabled = active;
	}

	public void OnHit(AttackHitInfo hitInfo)
	{
		// Rear hits and unblockable attacks get no block effect.
		if (Character.IsBlocking && hitInfo.canBeBlocked && (hitInfo.direction == AttackDirection.Front || hitInfo.direction == AttackDirection.Flank))
		{
			// BlockStatus comes from this hitbox's object or is assigned from outside; it may be
			// absent, in which case a blocked hit plays no effect.
			if (BlockStatus != null)
				BlockStatus.OnHit(hitInfo);
		}
	}
}
