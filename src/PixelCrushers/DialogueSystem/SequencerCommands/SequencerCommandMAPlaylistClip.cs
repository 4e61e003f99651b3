/*
 * Sequencer command that plays a Master Audio playlist clip by name. It uses a named controller
 * when parameter 1 is given and the controller-less overload otherwise. A blank clip name only
 * logs a warning, and Stop is called on every path.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Plays a playlist clip by name.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: Clip name.
    /// 1: (Optional) Playlist controller to play on. Default = first playlist controller.
    /// </remarks>
    public class SequencerCommandMAPlaylistClip : BaseMasterAudioSequencerCommand
    {

        public SequencerCommandMAPlaylistClip()
        {
        }

        public void Start()
        {
            var clipName = this.GetParameter(0, null);
            var playlistControllerName = this.GetParameter(1, null);
            // A missing or empty clip name skips playback; the warning appears only when
            // LogWarnings is on.
            if (string.IsNullOrEmpty(clipName))
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: MAPlaylistClip({1}, {2}): clipName is blank", new System.Object[] { "Dialogue System", clipName, playlistControllerName }));
            }
            else
            {
                if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MAPlaylistClip({1}, {2})", new System.Object[] { "Dialogue System", clipName, playlistControllerName }));
                if (string.IsNullOrEmpty(playlistControllerName))
                {
                    DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip(clipName);
                }
                else
                {
                    // The parameters are clip then controller, but this call takes the controller
                    // first: "Theme, Music" becomes TriggerPlaylistClip("Music", "Theme").
                    DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip(playlistControllerName, clipName);
                }
            }
            Stop();
        }

    }
}
