// Replacement for the RAIN AI library: RAIN.Serialization, the attributes that mark what the AI's editor
// saves, and RAIN.Serialization.Serializers, the copy an AI's parts get when its rig is cloned.
using System;
using System.Reflection;

namespace RAIN.Serialization
{
    /// <summary>How the editor shows a saved field.</summary>
    public enum FieldVisibility
    {
        Public,
        Show
    }

    /// <summary>Marks a class whose fields the AI's editor saves.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RAINSerializableClassAttribute : Attribute
    {
    }

    /// <summary>Marks a field the AI's editor saves.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RAINSerializableFieldAttribute : Attribute
    {
        public FieldVisibility Visibility { get; set; }
    }
}

namespace RAIN.Serialization.Serializers
{
    /// <summary>Copies a part of an AI field by field, so that a cloned AI does not share it with its original.</summary>
    public static class RAINSerializer
    {
        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static T Copy<T>(T source) where T : class
        {
            return source == null ? null : (T)s_memberwiseClone.Invoke(source, null);
        }
    }
}
