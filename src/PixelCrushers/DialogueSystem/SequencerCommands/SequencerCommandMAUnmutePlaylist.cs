/*
 * Sequencer command that unmutes Master Audio playlists by parameter 0. The AllKeyword value calls
 * UnmuteAllPlaylists, a missing or empty value calls the parameterless UnmutePlaylist, and any
 * other text names a controller. Stop runs after the chosen call.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Unmutes a playlist.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: (Optional) Playlist controller name. Default = first one.
    /// </remarks>
    public class SequencerCommandMAUnmutePlaylist : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAUnmutePlaylist()
        {
        }

        public void Start()
        {
            var controllerName = this.GetParameter(0, null);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MAUnmutePlaylist({1})", new System.Object[] { "Dialogue System", controllerName }));
            if (string.Equals(controllerName, AllKeyword))
            {
                DarkTonic.MasterAudio.MasterAudio.UnmuteAllPlaylists();
            }
            else if (string.IsNullOrEmpty(controllerName))
            {
                // Reached when parameter 0 is absent or empty; the choice of controller is left to
                // the overload that takes no name.
                DarkTonic.MasterAudio.MasterAudio.UnmutePlaylist();
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.UnmutePlaylist(controllerName);
            }
            Stop();
        }

    }
}
