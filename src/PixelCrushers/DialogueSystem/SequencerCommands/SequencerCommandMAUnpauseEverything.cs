/*
 * Sequencer command with no parameters that calls Master Audio's UnpauseEverything, logging first
 * when LogInfo is on, then calls Stop to end the command.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandMAUnpauseEverything : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAUnpauseEverything()
        {
        }

        public void Start()
        {
            if (DialogueDebug.LogInfo) Debug.Log("Dialogue System: Sequencer: MAUnpauseEverything()");
            DarkTonic.MasterAudio.MasterAudio.UnpauseEverything();
            Stop();
        }

    }
}
