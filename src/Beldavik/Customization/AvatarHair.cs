namespace Beldavik.Customization
{
    /// <summary>
    /// A hair or beard style: its slot and overlay, and the stubble's slot and overlay worn with it.
    /// </summary>
    [System.Serializable]
    public class AvatarHair
    {
        public AvatarSlot hairSlot;
        public AvatarOverlay hairOverlay;
        public AvatarSlot stubbleSlot;
        public AvatarOverlay stubbleOverlay;
    }
}
