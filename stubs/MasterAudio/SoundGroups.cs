// Replacement for the Master Audio library (DarkTonic.MasterAudio): its sound groups and their variations,
// with only what the game's files and the MasterAudio class use. Each variation plays silently through its
// own AudioSource, which keeps the clip, volume and pitch of the current play.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>A sound group: the object's name is the group's name, its children the variations.</summary>
    public class MasterAudioGroup : MonoBehaviour
    {
        [SerializeField] private string m_busName;
        [SerializeField] private float m_groupMasterVolume = 1f;

        internal float GroupVolume { get { return m_groupMasterVolume; } }

        internal GroupBus Bus { get { return MasterAudio.FindBus(m_busName); } }

        /// <summary>A random variation that is free, else a random one (it starts over).</summary>
        internal SoundGroupVariation PickVariation()
        {
            SoundGroupVariation[] all = GetComponentsInChildren<SoundGroupVariation>(true);
            if (all.Length == 0)
            {
                Debug.LogWarning("MasterAudio: sound group '" + name + "' has no variation.");
                return null;
            }
            var free = new List<SoundGroupVariation>();
            foreach (SoundGroupVariation variation in all)
            {
                if (!variation.IsPlaying) free.Add(variation);
            }
            return free.Count > 0 ? free[UnityEngine.Random.Range(0, free.Count)] : all[UnityEngine.Random.Range(0, all.Length)];
        }
    }

    /// <summary>One variation of a sound group, playing through its AudioSource.</summary>
    [RequireComponent(typeof(AudioSource))]
    public class SoundGroupVariation : MonoBehaviour
    {
        [NonSerialized] private AudioSource m_audio;
        [NonSerialized] private float m_originalVolume;
        [NonSerialized] private float m_originalPitch;
        [NonSerialized] private float m_level;
        [NonSerialized] private float m_setVolume;
        [NonSerialized] private bool m_paused;
        [NonSerialized] private Coroutine m_delayed;

        /// <summary>The source that plays this variation; its clip, volume and pitch are the current play's.</summary>
        public AudioSource VarAudio
        {
            get
            {
                if (m_audio == null) Awake();
                return m_audio;
            }
        }

        /// <summary>Playing, waiting for its delay, or paused by the mixer.</summary>
        public bool IsPlaying { get { return VarAudio.isPlaying || m_paused || m_delayed != null; } }

        public bool IsPaused { get { return m_paused; } }

        private void Awake()
        {
            if (m_audio != null) return;
            m_audio = GetComponent<AudioSource>();
            m_originalVolume = m_audio.volume;
            m_originalPitch = m_audio.pitch;
        }

        /// <summary>Sets the play's volume (the variation's own, times the level given, the bus's, and 0 while
        /// the mixer is muted) and pitch at once, and starts it after the delay.</summary>
        internal void Play(float level, float? pitch, float delay)
        {
            Stop();
            m_level = level;
            VarAudio.pitch = pitch.HasValue ? pitch.Value : m_originalPitch;
            ApplyVolume();
            if (delay > 0f) m_delayed = StartCoroutine(PlayAfter(delay));
            else VarAudio.Play();
        }

        private IEnumerator PlayAfter(float delay)
        {
            yield return new WaitForSeconds(delay);
            m_delayed = null;
            VarAudio.Play();
        }

        /// <summary>Applies the bus and mixer volumes to a play again, unless a caller has set its volume itself.</summary>
        internal void RefreshVolume()
        {
            if (IsPlaying && VarAudio.volume == m_setVolume) ApplyVolume();
        }

        private void ApplyVolume()
        {
            MasterAudioGroup group = GetComponentInParent<MasterAudioGroup>();
            GroupBus bus = group == null ? null : group.Bus;
            VarAudio.volume = MasterAudio.MixerMuted ? 0f : m_originalVolume * m_level * (bus == null ? 1f : bus.volume);
            m_setVolume = VarAudio.volume;
        }

        internal void Pause()
        {
            if (!VarAudio.isPlaying) return;
            VarAudio.Stop();
            m_paused = true;
        }

        /// <summary>Plays a paused variation again (the engine's silent source starts its clip over).</summary>
        internal void Unpause()
        {
            if (!m_paused) return;
            m_paused = false;
            VarAudio.Play();
        }

        internal void Stop()
        {
            if (m_delayed != null) StopCoroutine(m_delayed);
            m_delayed = null;
            m_paused = false;
            VarAudio.Stop();
        }
    }
}
