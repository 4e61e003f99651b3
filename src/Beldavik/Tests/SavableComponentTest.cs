/*
 * Sets the referenced UI controls to blank or zero on Awake and whenever ResetValues is called,
 * giving a known baseline.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.Tests
{
    public class SavableComponentTest : MonoBehaviour
    {
        public InputField playerName;
        public InputField playerCredits;
        public Toggle savedAshley;
        public Slider sfxVolume;
        public Slider musicVolume;

        private void Awake()
        {
            ResetValues();
        }

        public void ResetValues()
        {
            playerName.text = string.Empty;
            // The credits field is text, so zero is written as the string "0".
            playerCredits.text = "0";

            sfxVolume.value = 0;
            musicVolume.value = 0;
            savedAshley.isOn = false;
        }
    }
}
