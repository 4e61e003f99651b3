/*
 * Sequencer command that pauses Master Audio playlists by parameter 0. The AllKeyword value calls
 * PauseAllPlaylists, a missing or empty value calls the parameterless PausePlaylist, and any other
 * text is taken as a controller name. Stop runs after the chosen call.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Pauses a playlist.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: (Optional) Playlist controller to pause. Default = first.
    /// </remarks>
    public class SequencerCommandMAPausePlaylist : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAPausePlaylist()
        {
        }

        public void Start()
        {
            var controllerName = this.GetParameter(0, null);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MAPausePlaylist({1})", new System.Object[] { "Dialogue System", controllerName }));
            // string.Equals accepts a null name, so an absent parameter falls through to the blank
            // branch below.
            if (string.Equals(controllerName, AllKeyword))
            {
                DarkTonic.MasterAudio.MasterAudio.PauseAllPlaylists();
            }
            else if (string.IsNullOrEmpty(controllerName))
            {
                DarkTonic.MasterAudio.MasterAudio.PausePlaylist();
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.PausePlaylist(controllerName);
            }
            Stop();
        }

    }
}
