/*
 * Store walks the object's components in GetComponents order. For each one it asks the component
 * itself if it is an ISavableComponent, and otherwise asks a serializer found by the component's
 * exact type. Restore walks the stored entries and sends each one back by the same rule. The keys
 * are positions, so a restore relies on the object having the same components in the same order.
 * RuntimeStorage is listed under protobuf tag 100, so a reference typed as the base class is read
 * back as its subtype.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using ProtoBuf;

namespace Beldavik.Saving
{
    /// <summary>
    /// The saved state of one game object: the data of each of its components that saves itself
    /// (ISavableComponent) or has a serializer marked with CustomSerializer, keyed by the
    /// component's index on the object, and whether the object was destroyed.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(RuntimeStorage))]
    [Serializable]
    public class GameObjectStorage
    {
        [ProtoMember(1)]
        public bool isDestroyed;

        [ProtoMember(2)]
        public Dictionary<int, ComponentStorage> components = new Dictionary<int, ComponentStorage>();

        private static Dictionary<Type, IComponentSerializer> s_serializers;

        public bool IsEmpty
        {
            // True when there is nothing to apply on load: no destruction and no component data.
            get { return !isDestroyed && components.Count == 0; }
        }

        public void Store(GameObject gameObject, SavePass savePass)
        {
            Component[] all = gameObject.GetComponents<Component>();
            for (int i = 0; i < all.Length; ++i)
            {
                ISavableComponent savable = all[i] as ISavableComponent;
                IComponentSerializer serializer = GetSerializer(all[i]);
                // A component's own Save wins over a registered serializer; a null result means no
                // entry, so the key is missing in the dictionary.
                ComponentStorage data = (savable != null) ? savable.Save(savePass) : (serializer != null) ? serializer.Save(all[i], savePass) : null;
                if (data != null)
                {
                    components[i] = data;
                }
            }
        }

        public void Restore(GameObject gameObject)
        {
            Component[] all = gameObject.GetComponents<Component>();
            foreach (KeyValuePair<int, ComponentStorage> entry in components)
            {
                // Entries whose index is past the current component count are skipped and not
                // applied.
                if (entry.Key < all.Length)
                {
                    ISavableComponent savable = all[entry.Key] as ISavableComponent;
                    IComponentSerializer serializer = GetSerializer(all[entry.Key]);
                    if (savable != null)
                    {
                        savable.Load(entry.Value);
                    }
                    else if (serializer != null)
                    {
                        serializer.Load(all[entry.Key], entry.Value);
                    }
                }
            }
        }

        private static IComponentSerializer GetSerializer(Component component)
        {
            if (s_serializers == null)
            {
                // Built on first use and shared by all instances. Only the assembly that declares
                // IComponentSerializer is scanned, and of two classes naming the same component
                // type the later one found replaces the earlier.
                s_serializers = new Dictionary<Type, IComponentSerializer>();
                foreach (Type type in typeof(IComponentSerializer).Assembly.GetTypes())
                {
                    CustomSerializerAttribute attribute = type.GetCustomAttribute<CustomSerializerAttribute>();
                    if (attribute != null)
                    {
                        s_serializers[attribute.ComponentType] = (IComponentSerializer)Activator.CreateInstance(type);
                    }
                }
            }

            IComponentSerializer serializer;
            // The lookup uses the exact runtime type, so a subclass of a registered component type
            // gets no serializer and returns null.
            s_serializers.TryGetValue(component.GetType(), out serializer);
            return serializer;
        }
    }

    /// <summary>
    /// The saved state of an object spawned at run time (see RuntimeDataCollector).
    /// </summary>
    [ProtoContract]
    [Serializable]
    public class RuntimeStorage : GameObjectStorage
    {
    }

    /// <summary>
    /// Marks an IComponentSerializer with the type of component it saves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomSerializerAttribute : Attribute
    {
        public Type ComponentType { get; private set; }

        public CustomSerializerAttribute(Type componentType)
        {
            ComponentType = componentType;
        }
    }
}
