/*
 * Manages a list of cloud save games that can be reached by index or unique ID. Load, AddSaveGame,
 * LoadSaveGame and DeleteSaveGame return AsyncTask results instead of values, and byte arrays
 * carry the raw save data.
 */
namespace Beldavik
{
    /// <summary>
    /// Synchronized save game manager 
    /// </summary>
    public interface ICloudSaveGameManager
    {
        bool IsLoaded { get; }
        int SaveGameCount { get; }

        void Dispose();
        CloudSaveGame GetSaveGame(int index);
        CloudSaveGame GetSaveGame(string uniqueID);
        AsyncTask<bool> AddSaveGame(CloudSaveGame saveGame, byte[] binaryData);
        AsyncTask<byte[]> LoadSaveGame(CloudSaveGame saveGame);
        AsyncTask<bool> DeleteSaveGame(int index);
        AsyncTask<bool> Load();
        void Unload();
        void SortByDate();
    }
}
