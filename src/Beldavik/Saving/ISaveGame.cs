/*
 * Metadata of a save game: title, unique ID, version, type and timestamp, all of them read-write.
 */
using System;
namespace Beldavik.Saving
{
    public interface ISaveGame
    {
        string Title { get; set; }
        string UniqueID { get; set; }
        int Version { get; set; }
        SaveGameType Type { get; set; }
        DateTime Timestamp { get; set; }
    }
}
