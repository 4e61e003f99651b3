/*
 * Sequencer command that starts a random clip on Master Audio playlists selected by parameter 0.
 * The AllKeyword value targets every controller, a blank value uses the parameterless overload,
 * and other text names one controller. Stop runs once afterward.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Plays a random playlist clip.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: (Optional) Playlist controller to play on. Default = first playlist controller.
    /// </remarks>
    public class SequencerCommandMARandomPlaylistClip : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMARandomPlaylistClip()
        {
        }

        public void Start()
        {
            var controllerName = this.GetParameter(0, null);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MARandomPlaylistClip({1})", new System.Object[] { "Dialogue System", controllerName }));
            if (string.Equals(controllerName, AllKeyword))
            {
                // The all case loops over PlaylistController.Instances and triggers each one by
                // its name, so three controllers give three separate random picks; an empty list
                // triggers nothing.
                var playlists = DarkTonic.MasterAudio.PlaylistController.Instances;
                for (int i = 0; i < playlists.Count; i++)
                {
                    DarkTonic.MasterAudio.MasterAudio.TriggerRandomPlaylistClip(playlists[i].name);
                }
            }
            else if (string.IsNullOrEmpty(controllerName))
            {
                DarkTonic.MasterAudio.MasterAudio.TriggerRandomPlaylistClip();
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.TriggerRandomPlaylistClip(controllerName);
            }
            Stop();
        }

    }
}
