using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Fades a playlist to a target volume.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: Target volume
    /// 1: (Optional) Duration in seconds.
    /// 2: (Optional) Playlist controller name (not the Auto Start Playlist's name) 
    ///    to fade multiple at once. Default = all.
    /// </remarks>
    public class SequencerCommandMAFadePlaylist : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAFadePlaylist()
        {
        }

        public void Start()
        {
            // A missing volume or duration becomes 0. For example, MAFadePlaylist() fades to
            // silence immediately, because the duration is zero seconds.
            var targetVolume = this.GetParameterAsFloat(0, 0f);
            var duration = this.GetParameterAsFloat(1, 0f);
            var controllerName = this.GetParameter(2, null);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MAFadePlaylist({1}, {2}, {3})", new System.Object[] { "Dialogue System", targetVolume, duration, controllerName }));
            // The all keyword walks every live PlaylistController by its object name. An empty or
            // null name instead uses the overload with no controller.
            if (string.Equals(controllerName, AllKeyword))
            {
                // This reads the live controller list each time. If no controllers exist, the loop
                // does nothing and the command still stops.
                var playlists = DarkTonic.MasterAudio.PlaylistController.Instances;
                for (int i = 0; i < playlists.Count; i++)
                {
                    DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(playlists[i].name, targetVolume, duration);
                }
            }
            else if (string.IsNullOrEmpty(controllerName))
            {
                DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(targetVolume, duration);
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(controllerName, targetVolume, duration);
            }
            // Stop is called right after the fade begins, so the sequencer does not wait for the
            // fade to finish.
            Stop();
        }

    }
}
