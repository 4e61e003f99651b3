// Replacement for Simple RPG Camera's SimpleRpgCamera, written from the game's calls: a third-person
// camera orbiting its target each LateUpdate at the current preset's distance and offset. With
// allowRotation the player turns it with the "Mouse X" and "Mouse Y" axes (the game's input, TeamUtility's
// InputManager); with stayBehindTarget it swings round behind the target's heading. CyclePresets
// steps to the next preset; each preset also carries the offset of the game's aim reticle.
using System;
using TeamUtility.IO;
using UnityEngine;

public class SimpleRpgCamera : MonoBehaviour
{
	[Serializable]
	public class Preset
	{
		public float distance = 5f;								// from the point looked at
		public Vector2 targetOffset = new Vector2(0f, 1.5f);	// the point looked at: x to the target's side, y up
		public Vector2 reticleOffset;							// where the aim reticle sits on the screen
	}

	public Transform target;
	public Preset[] presets = { new Preset() };
	public bool allowRotation = true;
	public bool stayBehindTarget;
	public float rotationSensitivity = 3f;					// degrees per unit of mouse axis
	public float stayBehindSpeed = 180f;					// degrees per second
	public Vector2 pitchLimits = new Vector2(-30f, 70f);

	private float m_yaw;
	private float m_pitch;

	public int CurrentPreset { get; private set; }

	public void CyclePresets()
	{
		if (presets.Length > 0)
		{
			CurrentPreset = (CurrentPreset + 1) % presets.Length;
		}
	}

	void Start()
	{
		Vector3 euler = transform.eulerAngles;
		m_yaw = euler.y;
		m_pitch = euler.x > 180f ? euler.x - 360f : euler.x;
	}

	void LateUpdate()
	{
		if (target == null || presets.Length == 0)
		{
			return;
		}

		if (allowRotation)
		{
			m_yaw += InputManager.GetAxis("Mouse X") * rotationSensitivity;
			m_pitch = Mathf.Clamp(m_pitch - InputManager.GetAxis("Mouse Y") * rotationSensitivity, pitchLimits.x, pitchLimits.y);
		}

		if (stayBehindTarget)
		{
			// the shortest way round to the target's heading
			float delta = ((target.eulerAngles.y - m_yaw) % 360f + 540f) % 360f - 180f;
			m_yaw += Mathf.Clamp(delta, -stayBehindSpeed * Time.deltaTime, stayBehindSpeed * Time.deltaTime);
		}

		Preset preset = presets[CurrentPreset];
		Quaternion rotation = Quaternion.Euler(m_pitch, m_yaw, 0f);
		Vector3 focus = target.position + Vector3.up * preset.targetOffset.y + rotation * Vector3.right * preset.targetOffset.x;
		transform.rotation = rotation;
		transform.position = focus - rotation * Vector3.forward * preset.distance;
	}
}
