// Replacement for the Master Audio library (DarkTonic.MasterAudio): a small working version with only the
// members the game's files call, written from those callers. Nothing is heard (the engine's audio is
// silent), but the state is kept: which variation of a sound group plays and at what volume, bus volumes,
// which playlist and song each playlist controller plays, at what volume, muted or paused.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>A bus: one volume for every sound group routed to it.</summary>
    [Serializable]
    public class GroupBus
    {
        public string busName;
        public float volume = 1f;
    }

    /// <summary>A music playlist: its songs, played in order.</summary>
    [Serializable]
    public class Playlist
    {
        public string playlistName;
        public List<AudioClip> songs = new List<AudioClip>();
    }

    /// <summary>What a play did: the variation that plays the sound.</summary>
    public class PlaySoundResult
    {
        public SoundGroupVariation ActingVariation { get; internal set; }
    }

    /// <summary>
    /// The mixer: the scene's one Master Audio object. Its child objects with a MasterAudioGroup are the
    /// sound groups (found by object name), their children the variations; it holds the buses and the
    /// playlists that the playlist controllers play.
    /// </summary>
    public class MasterAudio : MonoBehaviour
    {
        [SerializeField] private List<GroupBus> m_groupBuses = new List<GroupBus>();
        [SerializeField] private List<Playlist> m_musicPlaylists = new List<Playlist>();
        [SerializeField] private float m_playlistMasterVolume = 1f;
        [SerializeField] private bool m_mixerMuted;

        private static MasterAudio s_instance;

        private void Awake()
        {
            s_instance = this;
        }

        private void OnDestroy()
        {
            if (s_instance == this) s_instance = null;
        }

        private static MasterAudio Instance
        {
            get
            {
                if (s_instance == null) Debug.LogError("MasterAudio: there is no Master Audio object in the scene.");
                return s_instance;
            }
        }

        /// <summary>Whether the mixer is muted: its sound groups play at volume 0 until UnmuteEverything.</summary>
        public static bool MixerMuted { get { return s_instance != null && s_instance.m_mixerMuted; } }

        /// <summary>Scales the volume of every playlist controller.</summary>
        public static float PlaylistMasterVolume
        {
            get { return s_instance == null ? 1f : s_instance.m_playlistMasterVolume; }
            // Only the stored value changes here; each playlist controller applies it to its
            // AudioSource on its own next Update, whereas Master Audio's setter updates the
            // controllers' volumes at once.
            set { if (Instance != null) Instance.m_playlistMasterVolume = value; }
        }

        // Sound groups ---------------------------------------------------------------------------

        public static PlaySoundResult PlaySound(string sType)
        {
            return Play(sType, null, 1f, null, 0f);
        }

        public static void PlaySound3DAndForget(string sType, Transform sourceTrans)
        {
            Play(sType, sourceTrans.position, 1f, null, 0f);
        }

        /// <summary>Plays one variation of the group at the position, after the delay; null when none plays.</summary>
        public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f)
        {
            return Play(sType, sourcePosition, volumePercentage, pitch, delaySoundTime);
        }

        public static void StopAllOfSound(string sType)
        {
            MasterAudioGroup group = FindGroup(sType);
            if (group == null) return;
            foreach (SoundGroupVariation variation in group.GetComponentsInChildren<SoundGroupVariation>(true)) variation.Stop();
        }

        private static PlaySoundResult Play(string groupName, Vector3? position, float volumePercentage, float? pitch, float delay)
        {
            MasterAudioGroup group = FindGroup(groupName);
            SoundGroupVariation variation = group == null ? null : group.PickVariation();
            if (variation == null) return null;
            if (position.HasValue) variation.transform.position = position.Value;
            variation.Play(volumePercentage * group.GroupVolume, pitch, delay);
            return new PlaySoundResult { ActingVariation = variation };
        }

        private static MasterAudioGroup FindGroup(string groupName)
        {
            if (Instance == null) return null;
            foreach (MasterAudioGroup group in Instance.GetComponentsInChildren<MasterAudioGroup>(true))
            {
                if (group.name == groupName) return group;
            }
            Debug.LogWarning("MasterAudio: there is no sound group named '" + groupName + "'.");
            return null;
        }

        // Buses ----------------------------------------------------------------------------------

        public static void SetBusVolumeByName(string busName, float newVolume)
        {
            GroupBus bus = FindBus(busName);
            if (bus == null)
            {
                Debug.LogWarning("MasterAudio: there is no bus named '" + busName + "'.");
                return;
            }
            bus.volume = newVolume;
            RefreshVolumes();
        }

        internal static GroupBus FindBus(string busName)
        {
            if (s_instance == null || string.IsNullOrEmpty(busName)) return null;
            return s_instance.m_groupBuses.Find(b => b.busName == busName);
        }

        private static void RefreshVolumes()
        {
            foreach (SoundGroupVariation variation in Instance.GetComponentsInChildren<SoundGroupVariation>(true)) variation.RefreshVolume();
        }

        // Playlists ------------------------------------------------------------------------------

        internal static Playlist FindPlaylist(string playlistName)
        {
            if (Instance == null) return null;
            return Instance.m_musicPlaylists.Find(p => p.playlistName == playlistName);
        }

        /// <summary>Runs the action on the named controller, or on the first one when no name is given.</summary>
        private static void OnController(string controllerName, Action<PlaylistController> action)
        {
            PlaylistController controller = null;
            if (string.IsNullOrEmpty(controllerName))
            {
                if (PlaylistController.Instances.Count > 0) controller = PlaylistController.Instances[0];
            }
            else
            {
                controller = PlaylistController.InstanceByName(controllerName);
            }
            if (controller == null)
            {
                Debug.LogWarning("MasterAudio: there is no playlist controller" + (string.IsNullOrEmpty(controllerName) ? "." : " named '" + controllerName + "'."));
                return;
            }
            action(controller);
        }

        private static void OnAllControllers(Action<PlaylistController> action)
        {
            foreach (PlaylistController controller in PlaylistController.Instances.ToArray()) action(controller);
        }

        public static void ChangePlaylistByName(string playlistName, bool playFirstClip)
        {
            OnController(null, c => c.ChangePlaylist(playlistName, playFirstClip));
        }

        public static void ChangePlaylistByName(string playlistControllerName, string playlistName, bool playFirstClip)
        {
            OnController(playlistControllerName, c => c.ChangePlaylist(playlistName, playFirstClip));
        }

        public static void FadePlaylistToVolume(float targetVolume, float fadeTime)
        {
            OnController(null, c => c.FadeToVolume(targetVolume, fadeTime));
        }

        public static void FadePlaylistToVolume(string playlistControllerName, float targetVolume, float fadeTime)
        {
            OnController(playlistControllerName, c => c.FadeToVolume(targetVolume, fadeTime));
        }

        public static void MutePlaylist() { OnController(null, c => c.m_isMuted = true); }
        public static void MutePlaylist(string playlistControllerName) { OnController(playlistControllerName, c => c.m_isMuted = true); }
        public static void MuteAllPlaylists() { OnAllControllers(c => c.m_isMuted = true); }
        public static void UnmutePlaylist() { OnController(null, c => c.m_isMuted = false); }
        public static void UnmutePlaylist(string playlistControllerName) { OnController(playlistControllerName, c => c.m_isMuted = false); }
        public static void UnmuteAllPlaylists() { OnAllControllers(c => c.m_isMuted = false); }
        public static void PausePlaylist() { OnController(null, c => c.Pause()); }
        public static void PausePlaylist(string playlistControllerName) { OnController(playlistControllerName, c => c.Pause()); }
        public static void PauseAllPlaylists() { OnAllControllers(c => c.Pause()); }
        public static void ResumePlaylist() { OnController(null, c => c.Resume()); }
        public static void ResumePlaylist(string playlistControllerName) { OnController(playlistControllerName, c => c.Resume()); }
        public static void StopPlaylist() { OnController(null, c => c.Stop()); }
        public static void StopPlaylist(string playlistControllerName) { OnController(playlistControllerName, c => c.Stop()); }
        public static void StopAllPlaylists() { OnAllControllers(c => c.Stop()); }
        public static void TriggerNextPlaylistClip() { OnController(null, c => c.PlayNextSong()); }
        public static void TriggerNextPlaylistClip(string playlistControllerName) { OnController(playlistControllerName, c => c.PlayNextSong()); }
        public static void TriggerRandomPlaylistClip() { OnController(null, c => c.PlayRandomSong()); }
        public static void TriggerRandomPlaylistClip(string playlistControllerName) { OnController(playlistControllerName, c => c.PlayRandomSong()); }
        public static void TriggerPlaylistClip(string clipName) { OnController(null, c => c.PlaySong(clipName)); }
        public static void TriggerPlaylistClip(string playlistControllerName, string clipName) { OnController(playlistControllerName, c => c.PlaySong(clipName)); }

        // The mixer: every sound group --------------------------------------------------------------

        public static void PauseMixer() { OnAllVariations(v => v.Pause()); }
        public static void UnpauseMixer() { OnAllVariations(v => v.Unpause()); }
        public static void StopMixer() { OnAllVariations(v => v.Stop()); }

        /// <summary>Unmutes the mixer and every playlist.</summary>
        public static void UnmuteEverything()
        {
            if (Instance == null) return;
            Instance.m_mixerMuted = false;
            RefreshVolumes();
            UnmuteAllPlaylists();
        }

        /// <summary>Unpauses the mixer and resumes every playlist.</summary>
        public static void UnpauseEverything()
        {
            UnpauseMixer();
            OnAllControllers(c => c.Resume());
        }

        private static void OnAllVariations(Action<SoundGroupVariation> action)
        {
            if (Instance == null) return;
            foreach (SoundGroupVariation variation in Instance.GetComponentsInChildren<SoundGroupVariation>(true)) action(variation);
        }
    }
}
