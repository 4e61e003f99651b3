/*
 * Keeps the dismount button visible only while the player rides a horse that is not swimming, and
 * forwards presses to MobileInputAdapter.DismountHorse. Start sets the first visibility and hooks
 * the player's mount and dismount events. Mounting subscribes to the loaded horse's swim events
 * and dismounting removes them, so swim start hides the button and swim end shows it again.
 */
using UnityEngine;

namespace Beldavik.UI.Mobile
{
    public class DismountButton : MonoBehaviour
    {
        void Start()
        {
            PlayerController player = PlayerController.GetInstance();
            player.HorseMounted += HandleHorseMounted;
            player.HorseDismounted += HandleHorseDismounted;
            // With no loaded horse, visibility follows IsRiding alone and no swim events are
            // hooked.
            if (HorseManager.LoadedHorse != null)
            {
                gameObject.SetActive(player.IsRiding && !HorseManager.LoadedHorse.IsSwimming);
                // Swim events are hooked here only when already riding; otherwise
                // HandleHorseMounted hooks them later.
                if (player.IsRiding)
                {
                    HorseManager.LoadedHorse.SwimStarted += HandleHorseSwimStart;
                    HorseManager.LoadedHorse.SwimEnded += HandleHorseSwimEnd;
                }
            }
            else
            {
                gameObject.SetActive(player.IsRiding);
            }
        }

        void OnDestroy()
        {
            // Unhooks only the player events, and only if a player instance still exists.
            PlayerController player = PlayerController.GetInstance();
            if (player != null)
            {
                player.HorseMounted -= HandleHorseMounted;
                player.HorseDismounted -= HandleHorseDismounted;
            }
        }

        private void HandleHorseMounted()
        {
            HorseController horse = HorseManager.LoadedHorse;
            horse.SwimStarted += HandleHorseSwimStart;
            horse.SwimEnded += HandleHorseSwimEnd;
            // Mounting a horse that is already in water leaves the button hidden until SwimEnded
            // fires.
            gameObject.SetActive(!horse.IsSwimming);
        }
        private void HandleHorseDismounted()
        {
            // Uses the same LoadedHorse whose swim events HandleHorseMounted hooked.
            HorseController horse = HorseManager.LoadedHorse;
            horse.SwimStarted -= HandleHorseSwimStart;
            horse.SwimEnded -= HandleHorseSwimEnd;
            gameObject.SetActive(false);
        }

        private void HandleHorseSwimStart()
        {
            gameObject.SetActive(false);
        }
        /// <summary>
        /// Swim end shows the button without rechecking IsRiding, because these events are hooked
        /// only while mounted.
        /// </summary>
        private void HandleHorseSwimEnd()
        {
            gameObject.SetActive(true);
        }

        public void Dismount()
        {
            MobileInputAdapter.DismountHorse();
        }
    }
}
