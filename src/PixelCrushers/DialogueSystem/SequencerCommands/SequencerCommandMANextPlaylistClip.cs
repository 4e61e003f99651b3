/*
 * Sequencer command that advances Master Audio playlists to their next clip. Parameter 0 picks the
 * targets: the AllKeyword value, a blank value, or a controller name. Stop is called once after
 * whichever branch ran.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Plays the next playlist clip.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: (Optional) Playlist controller to switch. If unassigned and if only one at runtime, uses it.
    /// </remarks>
    public class SequencerCommandMANextPlaylistClip : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMANextPlaylistClip()
        {
        }

        public void Start()
        {
            var controllerName = this.GetParameter(0, null);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MANextPlaylistClip({1})", new System.Object[] { "Dialogue System", controllerName }));
            if (string.Equals(controllerName, AllKeyword))
            {
                // For the all case, each PlaylistController instance is triggered separately by
                // its name, so two controllers give two TriggerNextPlaylistClip calls; with no
                // instances, the loop does nothing.
                var playlists = DarkTonic.MasterAudio.PlaylistController.Instances;
                for (int i = 0; i < playlists.Count; i++)
                {
                    DarkTonic.MasterAudio.MasterAudio.TriggerNextPlaylistClip(playlists[i].name);
                }
            }
            else if (string.IsNullOrEmpty(controllerName))
            {
                DarkTonic.MasterAudio.MasterAudio.TriggerNextPlaylistClip();
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.TriggerNextPlaylistClip(controllerName);
            }
            Stop();
        }

    }
}
