/*
 * Sequencer command that writes a float from parameter 0 to Master Audio's PlaylistMasterVolume,
 * then calls Stop.
 */
using PixelCrushers.DialogueSystem;
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>
    /// Sets the playlist volume.
    /// </summary>
    /// <remarks>
    /// Parameters:
    /// 
    /// 0: Volume
    /// </remarks>
    public class SequencerCommandMASetPlaylistVolume : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMASetPlaylistVolume()
        {
        }

        public void Start()
        {
            // 0f is the fallback value, and the result is assigned with no clamping or range check
            // here.
            var volume = this.GetParameterAsFloat(0, 0f);
            if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Sequencer: MASetPlaylistVolume({1})", new System.Object[] { "Dialogue System", volume }));
            DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = volume;
            Stop();
        }

    }
}
