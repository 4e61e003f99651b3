namespace Beldavik.Saving
{
    public enum SaveLocation
    {
        /// <summary>
        /// PersistentDataPath is zero, so an unset field uses the platform directory.
        /// </summary>
        PersistentDataPath, // Platform specific directory (Android’s Datapath – /data/data/<bundle id>/files/ )
        GameFolder,  // Game installation folder (NOTE: your app must have write access)
        MyDocuments, // My Documents\My Games folder  (NOTE: your app must have write access)
    }
}
