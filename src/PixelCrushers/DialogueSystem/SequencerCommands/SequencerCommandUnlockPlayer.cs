/*
 * Dialogue System sequencer command that gives control back to the player and reactivates the
 * player's UI object. If no player exists, it logs a warning, and only when warnings are enabled.
 * It calls Stop straight away, so it finishes inside Start.
 */
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands
{

    /// <summary>
    /// Sequencer Command: UnlockPlayer()
    /// </summary>
    public class SequencerCommandUnlockPlayer : SequencerCommand
    {

        public void Start()
        {
            var controller = global::PlayerController.GetInstance();
            if (controller != null)
            {
                controller.SetControllable(true);
                controller.UI.SetActive(true);
            }
            else if (DialogueDebug.LogWarnings)
            {
                Debug.LogWarning(string.Format("{0}: Sequencer: Player wasn't found.", DialogueDebug.Prefix));
            }
            Stop();
        }
    }
}
