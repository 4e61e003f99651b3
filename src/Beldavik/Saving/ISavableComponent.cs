/*
 * A component that saves its own state into a ComponentStorage and loads it back.
 */
namespace Beldavik.Saving
{
    public interface ISavableComponent
    {
        ComponentStorage Save(SavePass savePass);
        void Load(ComponentStorage saveData);
    }
}
