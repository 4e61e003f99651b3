using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace Beldavik.Saving
{
    /// <summary>
    /// Binds only the types a save or settings file holds: the game's and the engine's types,
    /// core-library primitives, string, object, arrays of these and System.Collections.Generic
    /// types whose type arguments pass the same test, so a file cannot name other types.
    /// </summary>
    internal sealed class SaveDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // An unresolvable name gives null, which is rejected below.
            Type type = Type.GetType(typeName + ", " + assemblyName);

            if (IsAllowed(type))
            {
                return type;
            }

            throw new SerializationException("Unexpected type in save data: " + typeName);
        }

        private static bool IsAllowed(Type type)
        {
            if (type == null)
            {
                return false;
            }

            if (type.Assembly == typeof(SaveState).Assembly || type.Assembly == typeof(Vector3).Assembly)
            {
                return true;
            }

            if (type.Assembly != typeof(object).Assembly)
            {
                return false;
            }

            if (type.IsPrimitive || type == typeof(string) || type == typeof(object))
            {
                return true;
            }

            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }

            if (type.Namespace != "System.Collections.Generic")
            {
                return false;
            }

            foreach (Type argument in type.GetGenericArguments())
            {
                if (!IsAllowed(argument))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
