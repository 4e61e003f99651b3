/*
 * Sequencer command that resumes paused Master Audio playlists chosen by parameter 0. The choices
 * are the AllKeyword value, a blank value for the parameterless overload, or a controller name.
 * Stop is called after whichever call ran.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Resumes a paused playlist.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: (Optional) Playlist controller to resume. Default = first one.
    /// </remarks>
    public class SequencerCommandMAResumePlaylist : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAResumePlaylist()
        {
        }

        public void Start()
        {
            var controllerName = this.GetParameter(0, null);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MAResumePlaylist({1})", new System.Object[] { "Dialogue System", controllerName }));
            if (string.Equals(controllerName, AllKeyword))
            {
                // The all case walks PlaylistController.Instances and resumes each one by its
                // name, so two controllers mean two ResumePlaylist calls; with no instances,
                // nothing is resumed.
                var playlists = DarkTonic.MasterAudio.PlaylistController.Instances;
                for (int i = 0; i < playlists.Count; i++)
                {
                    DarkTonic.MasterAudio.MasterAudio.ResumePlaylist(playlists[i].name);
                }
            }
            else if (string.IsNullOrEmpty(controllerName))
            {
                // A blank or absent parameter uses the overload that takes no controller name.
                DarkTonic.MasterAudio.MasterAudio.ResumePlaylist();
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.ResumePlaylist(controllerName);
            }
            Stop();
        }

    }
}
