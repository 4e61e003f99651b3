/*
 * Shows the jump button only when the player is a PlayerHumanoidController, and forwards presses
 * to MobileInputAdapter.Jump.
 */
using UnityEngine;

namespace Beldavik.UI.Mobile
{
    public class JumpButton : MonoBehaviour
    {
        void Start()
        {
            PlayerController player = PlayerController.GetInstance();
            gameObject.SetActive(player is PlayerHumanoidController);
        }

        public void Jump()
        {
            MobileInputAdapter.Jump();
        }
    }
}
