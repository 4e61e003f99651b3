/*
 * Sequencer command with no parameters that unpauses the Master Audio mixer, logging first when
 * LogInfo is on, then calls Stop.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandMAUnpauseMixer : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAUnpauseMixer()
        {
        }

        public void Start()
        {
            if (DialogueDebug.LogInfo) Debug.Log("Dialogue System: Sequencer: MAUnpauseMixer()");
            DarkTonic.MasterAudio.MasterAudio.UnpauseMixer();
            Stop();
        }

    }
}
