using RAIN.Core;
using RAIN.Serialization;
using UnityEngine;

/// <summary>
/// Class that contains method callbacks for an AI shared movement module 
/// </summary>
[RAINSerializableClass, RAINElement("AISharedMovementModule")]
public class AISharedMovementModule : CustomAIElement, IRequireRuntimeAnimator {

	// The animator
	private Animator m_animator = null;

	/// <summary>
	/// Called to initilized the AI
	/// </summary>
	public override void AIInit () {
		base.AIInit();

		m_animator = this.AI.Body.GetComponentInChildren<Animator>();
		this.AI.WorkingMemory.SetItem<Vector3>("startPosition", this.AI.Body.transform.position);
		this.AI.WorkingMemory.SetItem<Vector3>("startRotation", this.AI.Body.transform.eulerAngles);
	}

	/// <summary>
	/// Called pre each cycle of the AI
	/// </summary>
	public override void Pre () {
		base.Pre();

		if (m_animator != null) {
			// Animator move values are reduced to -1, 0 or 1, with a 0.1 dead zone.
			float moveVertical = m_animator.GetFloat("MoveVertical");
			float moveHorizontal = m_animator.GetFloat("MoveHorizontal");
			moveVertical = (Mathf.Abs(moveVertical) > 0.1f ? Mathf.Sign(moveVertical) : 0f);
			moveHorizontal = (Mathf.Abs(moveHorizontal) > 0.1f ? Mathf.Sign(moveHorizontal) : 0f);

			// Example: vertical 0.7 and horizontal -0.3 become 1 and -1, giving a magnitude of
			// about 1.414; a single axis gives 1 and none gives 0.
			m_animator.SetFloat("InputMagnitude", Mathf.Sqrt(moveHorizontal * moveHorizontal + moveVertical * moveVertical));
		}
	}

	
	/// <summary>
	/// Set the animator
	/// </summary>
	/// <param name="animator">The animator</param>
	public void SetAnimator(Animator animator) {
		// Replaces the animator found in AIInit, so later cycles read the new one.
		m_animator = animator;
	}
}
