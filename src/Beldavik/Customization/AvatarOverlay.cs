using UnityEngine;

namespace Beldavik.Customization
{
    /// <summary>
    /// A texture laid over an avatar's slot (skin, face, markings, hair), drawn as it is or tinted
    /// with its colour.
    /// </summary>
    [System.Serializable]
    public class AvatarOverlay
    {
        public enum OverlayType
        {
            Texture,
            Color
        }

        public OverlayType overlayType;
        public Color color = Color.white;

        /// <summary>
        /// A new overlay like the one given, so a change to it leaves the original as it is.
        /// </summary>
        public static AvatarOverlay Copy(AvatarOverlay overlay)
        {
            return new AvatarOverlay { overlayType = overlay.overlayType, color = overlay.color };
        }
    }
}
