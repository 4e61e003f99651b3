/*
 * Sequencer command with no parameters that pauses the Master Audio mixer, logging first when
 * LogInfo is on, then calls Stop.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandMAPauseMixer : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAPauseMixer()
        {
        }

        public void Start()
        {
            if (DialogueDebug.LogInfo) Debug.Log("Dialogue System: Sequencer: MAPauseMixer()");
            DarkTonic.MasterAudio.MasterAudio.PauseMixer();
            Stop();
        }

    }
}
