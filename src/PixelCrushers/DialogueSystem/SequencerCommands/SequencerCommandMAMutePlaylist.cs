/*
 * Sequencer command that mutes Master Audio playlists chosen by parameter 0. The AllKeyword value
 * mutes all playlists, a blank value uses the parameterless overload, and any other value is
 * passed on as a controller name. Stop follows in every case.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Mutes a playlist.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: (Optional) Playlist controller name (not its Auto Start Playlist's name). Default = first one.
    /// </remarks>
    public class SequencerCommandMAMutePlaylist : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAMutePlaylist()
        {
        }

        public void Start()
        {
            var controllerName = this.GetParameter(0, null);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MAMutePlaylist({1})", new System.Object[] { "Dialogue System", controllerName }));
            // Without this keyword check, the keyword would reach the last branch and be passed on
            // as a controller name.
            if (string.Equals(controllerName, AllKeyword))
            {
                DarkTonic.MasterAudio.MasterAudio.MuteAllPlaylists();
            }
            else if (string.IsNullOrEmpty(controllerName))
            {
                DarkTonic.MasterAudio.MasterAudio.MutePlaylist();
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.MutePlaylist(controllerName);
            }
            Stop();
        }

    }
}
