/*
 * Registry of GameObjectSerializer instances that can be looked up by ID. Register and Unregister
 * each return a bool.
 */
namespace Beldavik.Saving
{
    public interface ISceneDataCollector
    {
        bool IsRegistered(GameObjectSerializer serializer);
        GameObjectSerializer GetByID(string serializerID);
        bool Register(GameObjectSerializer serializer);
        bool Unregister(GameObjectSerializer serializer);
    }
}
