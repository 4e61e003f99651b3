/*
 * Key-value cloud store with typed setters and getters. Each getter takes a fallback value, which
 * is false, 0 or null when it is omitted. IsSaving, IsLoading and IsSyncing expose progress state
 * next to Save, Update and Dispose.
 */
namespace Beldavik
{
    public interface ICloudStorage
    {
        string SaveID { get; }
        bool IsAvailable { get; }

        bool IsSaving { get; }
        bool IsLoading { get; }
        bool IsSyncing { get; }

        void Save();
        void Update();
        void Dispose();
        void DeleteAll();

        void SetBool(string key, bool value);
        void SetInt(string key, int value);
        void SetFloat(string key, float value);
        void SetString(string key, string value);
        bool GetBool(string key, bool defValue = false);
        int GetInt(string key, int defValue = 0);
        float GetFloat(string key, float defValue = 0);
        string GetString(string key, string defValue = null);
    }
}
