/*
 * Sequencer command with no parameters that calls Master Audio's UnmuteEverything, logging first
 * when LogInfo is on, then calls Stop to end the command.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandMAUnmuteEverything : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAUnmuteEverything()
        {
        }

        public void Start()
        {
            if (DialogueDebug.LogInfo) Debug.Log("Dialogue System: Sequencer: MAUnmuteEverything()");
            DarkTonic.MasterAudio.MasterAudio.UnmuteEverything();
            Stop();
        }

    }
}
