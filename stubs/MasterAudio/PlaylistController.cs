// Replacement for the Master Audio library (DarkTonic.MasterAudio): the playlist controller, with only the
// members the game's files call and the state a caller reads. A controller plays the songs of one of Master
// Audio's playlists in order through its AudioSource (silently), going on to the next song when one ends.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    [RequireComponent(typeof(AudioSource))]
    public class PlaylistController : MonoBehaviour
    {
        [SerializeField] private string m_startPlaylistName;
        [SerializeField] private float m_playlistVolume = 1f;
        [SerializeField] internal bool m_isMuted;

        private static readonly List<PlaylistController> s_instances = new List<PlaylistController>();

        [NonSerialized] private AudioSource m_audio;
        [NonSerialized] private Playlist m_playlist;
        [NonSerialized] private int m_songIndex = -1;
        [NonSerialized] private bool m_playing;
        [NonSerialized] private bool m_paused;
        [NonSerialized] private float m_fadeFrom;
        [NonSerialized] private float m_fadeTo;
        [NonSerialized] private float m_fadeTime;
        [NonSerialized] private float m_fadeElapsed = -1f;

        /// <summary>The live controllers, in the order they woke.</summary>
        public static List<PlaylistController> Instances
        {
            get
            {
                s_instances.RemoveAll(c => c == null);
                return s_instances;
            }
        }

        public static PlaylistController InstanceByName(string playlistControllerName)
        {
            return Instances.Find(c => c.name == playlistControllerName);
        }

        /// <summary>The name of the playlist it plays; null before one is set.</summary>
        public string PlaylistName { get { return m_playlist == null ? null : m_playlist.playlistName; } }

        /// <summary>The song it plays, or played last.</summary>
        public AudioClip CurrentSong { get { return m_audio.clip; } }

        public float PlaylistVolume { get { return m_playlistVolume; } }
        public bool IsMuted { get { return m_isMuted; } }
        public bool IsPaused { get { return m_paused; } }

        /// <summary>Playing a song, or paused in one; false once stopped.</summary>
        public bool IsPlaying { get { return m_playing; } }

        private void Awake()
        {
            m_audio = GetComponent<AudioSource>();
            s_instances.Add(this);
        }

        private void Start()
        {
            if (!string.IsNullOrEmpty(m_startPlaylistName)) ChangePlaylist(m_startPlaylistName, true);
            ApplyVolume();
        }

        private void OnDestroy()
        {
            s_instances.Remove(this);
        }

        private void Update()
        {
            // Fades run on unscaled time: the options menu fades the music while the game is paused.
            if (m_fadeElapsed >= 0f)
            {
                m_fadeElapsed += Time.unscaledDeltaTime;
                float t = m_fadeTime <= 0f ? 1f : Mathf.Clamp01(m_fadeElapsed / m_fadeTime);
                m_playlistVolume = Mathf.Lerp(m_fadeFrom, m_fadeTo, t);
                if (t >= 1f) m_fadeElapsed = -1f;
            }
            if (m_playing && !m_paused && !m_audio.isPlaying) PlayNextSong();
            ApplyVolume();
        }

        private void ApplyVolume()
        {
            m_audio.volume = m_isMuted ? 0f : m_playlistVolume * MasterAudio.PlaylistMasterVolume;
        }

        /// <summary>Fades the playlist's volume to the target over the time given (at once for 0).</summary>
        public void FadeToVolume(float targetVolume, float fadeTime)
        {
            m_fadeFrom = m_playlistVolume;
            m_fadeTo = targetVolume;
            m_fadeTime = fadeTime;
            m_fadeElapsed = 0f;
            if (fadeTime <= 0f) Update();
        }

        internal void ChangePlaylist(string playlistName, bool playFirstClip)
        {
            Playlist playlist = MasterAudio.FindPlaylist(playlistName);
            if (playlist == null)
            {
                Debug.LogWarning("MasterAudio: there is no playlist named '" + playlistName + "'.");
                return;
            }
            Stop();
            m_playlist = playlist;
            m_songIndex = -1;
            if (playFirstClip) PlaySong(0);
        }

        internal void PlayNextSong()
        {
            if (HasSongs()) PlaySong((m_songIndex + 1) % m_playlist.songs.Count);
        }

        internal void PlayRandomSong()
        {
            if (HasSongs()) PlaySong(UnityEngine.Random.Range(0, m_playlist.songs.Count));
        }

        internal void PlaySong(string clipName)
        {
            int index = m_playlist == null ? -1 : m_playlist.songs.FindIndex(s => s != null && s.name == clipName);
            if (index < 0) Debug.LogWarning("MasterAudio: playlist controller '" + name + "' has no song named '" + clipName + "' in its playlist.");
            else PlaySong(index);
        }

        private bool HasSongs()
        {
            if (m_playlist != null && m_playlist.songs.Count > 0) return true;
            Debug.LogWarning("MasterAudio: playlist controller '" + name + "' has no song to play.");
            return false;
        }

        private void PlaySong(int index)
        {
            m_songIndex = index;
            m_audio.clip = m_playlist.songs[index];
            m_audio.Play();
            m_playing = true;
            m_paused = false;
        }

        internal void Pause()
        {
            if (!m_playing) return;
            m_paused = true;
            m_audio.Stop();
        }

        /// <summary>Plays a paused song again (the engine's silent source starts its clip over).</summary>
        internal void Resume()
        {
            if (!m_paused) return;
            m_paused = false;
            m_audio.Play();
        }

        internal void Stop()
        {
            m_playing = false;
            m_paused = false;
            m_audio.Stop();
        }
    }
}
