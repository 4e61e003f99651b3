/*
 * Dialogue System sequencer command that takes control from the player and deactivates the
 * player's UI object. If no player exists, it logs a warning, and only when warnings are enabled.
 * It calls Stop straight away, so it finishes inside Start.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{

    /// <summary>
    /// Sequencer Command: LockPlayer()
    /// </summary>
    public class SequencerCommandLockPlayer : SequencerCommand
    {

        public void Start()
        {
            var controller = global::PlayerController.GetInstance();
            if (controller != null)
            {
                controller.SetControllable(false);
                controller.UI.SetActive(false);
            }
            else if (DialogueDebug.LogWarnings)
            {
                Debug.LogWarning(string.Format("{0}: Sequencer: Player wasn't found.", DialogueDebug.Prefix));
            }
            Stop();
        }
    }
}
