/*
 * Sequencer command that switches Master Audio to a named playlist, optionally on a named
 * controller. A blank playlist name only logs a warning; Stop runs on every path, so the command
 * ends even when nothing changed.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Changes a playlist.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: New playlist (either name or altName).
    /// 1: (Optional) Controller. If omitted, uses the same controller as the old playlist.
    /// </remarks>
    public class SequencerCommandMAChangePlaylist : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAChangePlaylist()
        {
        }

        public void Start()
        {
            var playlistName = this.GetParameter(0, null);
            var playlistControllerName = this.GetParameter(1, null);
            // A missing or empty name skips the change; the warning shows only when LogWarnings is
            // on.
            if (string.IsNullOrEmpty(playlistName))
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Sequencer: MAChangePlaylist({1}, {2}): playlistName is blank", new System.Object[] { "Dialogue System", playlistName, playlistControllerName }));
            }
            else
            {
                if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MAChangePlaylist({1}, {2})", new System.Object[] { "Dialogue System", playlistName, playlistControllerName }));
                // The parameters are playlist then controller, but the two-name call takes the
                // controller first: parameters "Battle, Music" call ChangePlaylistByName("Music",
                // "Battle", true).
                if (string.IsNullOrEmpty(playlistControllerName))
                {
                    DarkTonic.MasterAudio.MasterAudio.ChangePlaylistByName(playlistName, true);
                }
                else
                {
                    DarkTonic.MasterAudio.MasterAudio.ChangePlaylistByName(playlistControllerName, playlistName, true);
                }
            }
            Stop();
        }

    }
}
