/*
 * Creates one hit effect instance on Awake, replays it at each hit's position and rotation, and
 * destroys it along with the object.
 */
using UnityEngine;

public class BlockStatus : MonoBehaviour
{
	[SerializeField]
	private GameObject m_hitEffectPrefab;

	private CombatVisualEffect m_hitEffect;

	private void Awake()
	{
		m_hitEffect = CombatUtils.InstantiateVisualEffect(m_hitEffectPrefab);
	}

	private void OnDestroy()
	{
		CombatUtils.DestroyVisualEffect(m_hitEffect);
	}

	public void OnHit(AttackHitInfo hitInfo)
	{
		if (m_hitEffect != null)
		{
			m_hitEffect.Play(hitInfo.position, hitInfo.rotation);
		}
	}
}
