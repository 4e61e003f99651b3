/*
 * Sequencer command that stops Master Audio playlists by parameter 0. The AllKeyword value calls
 * StopAllPlaylists, a blank value calls the parameterless StopPlaylist, and other text names a
 * controller. Stop follows every branch.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Stops a playlist.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: (Optional) Playlist controller to stop. Default = first.
    /// </remarks>
    public class SequencerCommandMAStopPlaylist : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAStopPlaylist()
        {
        }

        public void Start()
        {
            var controllerName = this.GetParameter(0, null);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MAStopPlaylist({1})", new System.Object[] { "Dialogue System", controllerName }));
            // Without this keyword check, the keyword would reach the last branch and be passed as
            // a controller name.
            if (string.Equals(controllerName, AllKeyword))
            {
                DarkTonic.MasterAudio.MasterAudio.StopAllPlaylists();
            }
            else if (string.IsNullOrEmpty(controllerName))
            {
                DarkTonic.MasterAudio.MasterAudio.StopPlaylist();
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.StopPlaylist(controllerName);
            }
            Stop();
        }

    }
}
