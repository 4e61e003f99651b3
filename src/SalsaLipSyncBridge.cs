/*
 * Plays a MasterAudio sound variation through the SALSA 3D audio source, copying its clip, volume
 * and pitch so the character's lip sync follows the speech.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using CrazyMinnow.SALSA.UMA;

public class SalsaLipSyncBridge : MonoBehaviour
{
	[SerializeField]
	private CM_UmaSync m_umaSync;
	
	private void Awake()
	{
		if (m_umaSync == null)
		{
			m_umaSync = GetComponent<CM_UmaSync>();
		}
	}

	public void Play(SoundGroupVariation soundGroup)
	{
		// Without a salsa3D component, the variation is left untouched.
		if (m_umaSync.salsa3D != null)
		{
			m_umaSync.salsa3D.audioSrc.volume = soundGroup.VarAudio.volume;
			m_umaSync.salsa3D.audioSrc.pitch  = soundGroup.VarAudio.pitch;
			m_umaSync.salsa3D.SetAudioClip(soundGroup.VarAudio.clip);
			m_umaSync.salsa3D.Play();

			// Prevent MasterAudio from playing the clip.
			soundGroup.VarAudio.volume = 0;
		}
	}
}
