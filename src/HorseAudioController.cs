/*
 * Plays positional sound groups for a horse in response to messages sent to its game object,
 * reading the sibling horse controller's state to choose between walk, gallop and swim sounds.
 * Footstep, swim and stop messages do nothing unless footsteps are allowed. Switching movement
 * groups stops every instance of the other group so the two don't overlap.
 */
using UnityEngine;
using System.Collections;

using DarkTonic.MasterAudio;

public class HorseAudioController : MonoBehaviour {

	[SerializeField] private bool m_allowFootsteps = false;

	[SerializeField] private string m_spawnGroup;
	[SerializeField] private string m_walkGroup;
	[SerializeField] private string m_gallopGroup;
	[SerializeField] private string m_jumpGroup;
	[SerializeField] private string m_neighGroup;
	[SerializeField] private string m_swimGroup;

	private HorseController m_horseController;

	void Awake() {
		m_horseController = GetComponent<HorseController>();
	}

	/// <summary>
	/// The 0.6 second wait delays the spawn sound relative to the spawn message.
	/// </summary>
	IEnumerator OnHorseSpawned() {
		yield return new WaitForSeconds(0.6f);

		MasterAudio.PlaySound3DAndForget(m_spawnGroup, transform);
	}

	void OnHorsePlayMoveSound() {
		if (m_allowFootsteps) {
			// Gallop needs all three conditions; standing, trotting or any other state falls
			// through to the walk group.
			if (m_horseController.IsGalloping && m_horseController.IsMovingForward && m_horseController.State == HorseState.Exploration) {
				MasterAudio.PlaySound3DAndForget(m_gallopGroup, transform);
				MasterAudio.StopAllOfSound(m_walkGroup);
			} else {
				MasterAudio.PlaySound3DAndForget(m_walkGroup, transform);
				MasterAudio.StopAllOfSound(m_gallopGroup);
			}
		}
	}

	void OnHorsePlaySwimSound() {
		if (m_allowFootsteps) {
			if (m_horseController.IsSwimming && m_horseController.IsMovingForward && m_horseController.State == HorseState.Swimming) {
				MasterAudio.PlaySound3DAndForget(m_swimGroup, transform);
				MasterAudio.StopAllOfSound(m_walkGroup);
			} else {
				MasterAudio.PlaySound3DAndForget(m_walkGroup, transform);
				MasterAudio.StopAllOfSound(m_gallopGroup);
			}
		}
	}

	void OnHorseStopMoveSound() {
		if (m_allowFootsteps) {
			MasterAudio.StopAllOfSound(m_gallopGroup);
			MasterAudio.StopAllOfSound(m_walkGroup);
			MasterAudio.StopAllOfSound(m_swimGroup);
		}
	}

	void OnHorsePlayJumpSound() {
		MasterAudio.PlaySound3DAndForget(m_jumpGroup, transform);
	}

	void OnHorsePlayNeighSound() {
		MasterAudio.PlaySound3DAndForget(m_neighGroup, transform);
	}
	
}
