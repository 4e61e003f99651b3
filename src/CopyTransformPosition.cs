/*
 * Each frame, snaps this object's world position and rotation to a target Transform, and does
 * nothing while no target is set.
 */
using UnityEngine;

public class CopyTransformPosition : MonoBehaviour {

	[SerializeField] private Transform m_target;

	public Transform Target
	{
		get { return m_target; }
		set { m_target = value; }
	}
	
	// Update is called once per frame
	void Update () {

		if (m_target != null)
		{
			transform.position = m_target.position;
			transform.rotation = m_target.rotation;
		}
	}
}
