/*
 * Player preference store keyed by string. It holds untyped object values and adds a generic Get
 * overload, Has, Delete and DeleteAll.
 */
namespace Beldavik.Saving
{
    /// <summary>
    /// Player preferences
    /// </summary>
    public interface IDataStorage
    {
        void Set(string key, object value);
        object Get(string key, object defValue);
        T Get<T>(string key, T defValue);
        bool Has(string key);
        void Delete(string key);
        void DeleteAll();
    }
}
