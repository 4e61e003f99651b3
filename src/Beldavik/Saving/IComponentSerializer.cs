using UnityEngine;

namespace Beldavik.Saving
{
    /// <summary>
    /// Serializes and deserializes single Component data
    /// </summary>
    public interface IComponentSerializer
    {
        /// <summary>
        /// Works on a Component passed in from outside, unlike ISavableComponent, where the
        /// component saves itself.
        /// </summary>
        ComponentStorage Save(Component component, SavePass savePass);
        void Load(Component component, ComponentStorage saveData);
    }
}
