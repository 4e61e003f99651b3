/*
 * Sequencer command with no parameters that stops the Master Audio mixer, logging first when
 * LogInfo is on, then calls Stop.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    public class SequencerCommandMAStopMixer : BaseMasterAudioSequencerCommand
    {
        public SequencerCommandMAStopMixer()
        {
        }

        public void Start()
        {
            if (DialogueDebug.LogInfo) Debug.Log("Dialogue System: Sequencer: MAStopMixer()");
            DarkTonic.MasterAudio.MasterAudio.StopMixer();
            Stop();
        }

    }
}
