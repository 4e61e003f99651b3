// Replacement for SALSA lip-sync's Salsa3D (CrazyMinnow.SALSA), written from the game's calls: it plays
// a line through its own AudioSource. The mouth shapes SALSA drives from the sound's loudness need the
// engine's audio data and UMA's face, which the stand-in has not; the line is played and nothing more.
using UnityEngine;

namespace CrazyMinnow.SALSA
{
	public class Salsa3D : MonoBehaviour
	{
		public AudioSource audioSrc;

		public void SetAudioClip(AudioClip clip)
		{
			audioSrc.clip = clip;
		}

		public void Play()
		{
			audioSrc.Play();
		}
	}
}
