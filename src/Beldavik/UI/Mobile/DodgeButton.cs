/*
 * Forwards the dodge button press to MobileInputAdapter.Dodge.
 */
using UnityEngine;

namespace Beldavik.UI.Mobile
{
    public class DodgeButton : MonoBehaviour
    {
        public void Dodge()
        {
            MobileInputAdapter.Dodge();
        }
    }
}
