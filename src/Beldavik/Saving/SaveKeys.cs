/*
 * Holds the fixed string keys under which settings and save data are stored, plus a lookup that
 * picks the customization key for a player class.
 */
namespace Beldavik.Saving
{
    /// <summary>
    /// Standard save keys to use for a storage
    /// </summary>
    public static class SaveKeys
    {
        /// <summary>
        /// DialogSystemSaveData (DialogSystemSaveData)
        /// </summary>
        public const string DialogueSystemSaveData = "DialogSystemSaveData";

        /// <summary>
        /// DesiredSpawnLocation (DesiredSpawnLocation)
        /// </summary>
        public const string DesiredSpawnLocation = "DesiredSpawnLocation";

        /// <summary>
        /// PlayerActiveClass (PlayerActiveClass)
        /// </summary>
        public const string PlayerActiveClass = "PlayerActiveClass";

        /// <summary>
        /// PlayerCustomization (PlayerCustomization)
        /// </summary>
        public const string PlayerCustomization_Warrior = "PlayerCustomization_Warrior";

        /// <summary>
        /// Each class has its own customization key, so the three classes' customizations are
        /// stored separately.
        /// </summary>
        public const string PlayerCustomization_Ranger = "PlayerCustomization_Ranger";

        public const string PlayerCustomization_Mage = "PlayerCustomization_Mage";
        
        /// <summary>
        /// Maps a player class to one of the three customization keys: Warrior and Ranger have
        /// their own cases, and every other value falls through to the Mage key.
        /// </summary>
        public static string GetPlayerCustomizationSaveKey(PlayerClassType playerClass)
        {
            // Debug.Assert only runs in builds that define DEBUG, so elsewhere None or
            // NumPlayerClasses still reach the switch and get the Mage key.
            System.Diagnostics.Debug.Assert(playerClass != PlayerClassType.None && playerClass != PlayerClassType.NumPlayerClasses);

            switch (playerClass)
            {
                case PlayerClassType.Warrior:
                    return PlayerCustomization_Warrior;
                case PlayerClassType.Ranger:
                    return PlayerCustomization_Ranger;
                default:
                    return PlayerCustomization_Mage;
            }
        }

        /// <summary>
        /// These strings are the lookup keys, so changing a value orphans anything already stored
        /// under the old string.
        /// </summary>
        public const string CameraFOV = "CameraFOV";

        public const string ViewDistance = "ViewDistance";

        public const string LookSensitivity = "LookSensitivity";

        public const string MusicVolume = "MusicVolume";

        public const string SFXVolume = "SFXVolume";

        public const string Difficulty = "Difficulty";

        public const string AutoAim = "AutoAim";

        public const string InvertY = "InvertY";

        public const string SSAO = "SSAO";

        public const string Antialiasing = "Antialiasing";

        public const string Vignetting = "Vignetting";

        public const string Bloom = "Bloom";

        public const string FXPro = "FXPro";

        /// <summary>
        /// The stored key differs from the constant's name; the string, not the name, is what must
        /// stay stable.
        /// </summary>
        public const string HalfResolution = "FXProHalfResolution";

        public const string DynamicFog = "DynamicFog";

        /// <summary>
        /// Last saved value of the email the user put in for the Feedback form
        /// </summary>
        public const string LastUsedFeedbackEmail = "LastUsedFeedbackEmail";
    }
}
