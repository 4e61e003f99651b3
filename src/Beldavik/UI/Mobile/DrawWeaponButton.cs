/*
 * Calls MobileInputAdapter.SheatheWeapon when this button is pressed.
 */
using UnityEngine;

namespace Beldavik.UI.Mobile
{
    public class DrawWeaponButton : MonoBehaviour
    {
        public void SheatheWeapon()
        {
            MobileInputAdapter.SheatheWeapon();
        }
    }
}
