// Stand-in for the Unity engine: the base of every engine object, written from the game's calls.
// A destroyed object equals null and converts to false; Instantiate deep-clones what the engine
// would serialize; Destroy takes effect at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextID;
        [NonSerialized] int m_instanceID = ++s_nextID;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] string m_name;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int GetInstanceID() { return m_instanceID; }

        public override string ToString()
        {
            return (name ?? "") + " (" + GetType().FullName + ")";
        }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            Object o = other as Object;
            // As the engine compares: destroyed objects are equal, so a destroyed one still equals itself (and a list can remove it).
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode() { return m_instanceID; }

        // Instantiate -------------------------------------------------------------------------

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, true, position, rotation); }

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGO = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null) sourceGO = sourceComponent.gameObject;
            if (sourceGO == null)
            {
                Object copy = Cloner.CloneAsset(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = Cloner.CloneHierarchy(sourceGO, map);
            root.name = sourceGO.name + "(Clone)";
            Transform t = root.transform;
            if (parent != null)
            {
                t.SetParentInternal(parent, false);
                if (worldStays && !position.HasValue)
                {
                    t.position = sourceGO.transform.position;
                    t.rotation = sourceGO.transform.rotation;
                }
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            Engine.Bring(root);
            if (sourceComponent != null) return (Object)map[sourceComponent];
            return root;
        }

        // Destroy -----------------------------------------------------------------------------

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub; Unity refuses to destroy an asset unless
        /// it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj == null) return;
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            // For an object under a parent, this stub flags its root; Unity only logs a warning
            // for an object that is not a root and keeps nothing across loads.
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        // Finding -----------------------------------------------------------------------------

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T o in FindObjectsOfType<T>()) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in Engine.LiveObjects(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        // Called by the engine when the object goes; components and game objects override.
        internal virtual void OnEngineDestroy() { m_destroyed = true; }
    }

    /// <summary>Copies what the engine serializes: hierarchies, components and assets.</summary>
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        public static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CreateShell(source, null, map, pairs);
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);
            return root;
        }

        static GameObject CreateShell(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = GameObject.CreateDetached(source.name, source.transform is RectTransform);
            go.m_activeSelf = source.m_activeSelf;
            go.m_tag = source.m_tag;
            go.m_layer = source.m_layer;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyLocal(source.transform);
            if (parent != null) go.transform.SetParentInternal(parent, false);
            pairs.Add(new KeyValuePair<Component, Component>(source.transform, go.transform));
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = Engine.CreateComponentInstance(c.GetType());
                go.AttachComponent(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.m_children)
                CreateShell(child.gameObject, go.transform, map, pairs);
            return go;
        }

        public static Object CloneAsset(Object original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Engine.CreateScriptableInstance(original.GetType(), false);
            }
            else
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
            }
            map[original] = copy;
            CopyFields(original, copy, map);
            if (copy is ScriptableObject) Engine.AwakeScriptable((ScriptableObject)copy);
            return copy;
        }

        static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> list;
            if (s_fields.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!engineType)
                    {
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (!IsSerializable(f.FieldType)) continue;
                    }
                    else if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            s_fields[type] = list;
            return list;
        }

        /// <summary>Gives null serialized fields the values the engine's deserializer would: empty arrays,
        /// lists and strings, and new instances of serializable classes.</summary>
        public static void InitSerialized(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type ft = f.FieldType;
                if (f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                if (ft == typeof(string)) f.SetValue(target, "");
                else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                else if (!ft.IsValueType && !typeof(Object).IsAssignableFrom(ft) && IsSerializable(ft) && ft != typeof(object))
                {
                    object value = Engine.NewPlain(ft);
                    InitSerialized(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(type)) return true;
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
            if (type.IsInterface || type.IsAbstract) return false;
            if (type.Assembly == typeof(Object).Assembly) return type.IsValueType || type.IsSerializable;
            // Closed generic types such as Dictionary count as serializable in this stub, so
            // Instantiate deep-copies them; Unity does not serialize dictionaries, so its copy
            // does not get their contents.
            return type.IsSerializable && !type.IsGenericTypeDefinition;
        }

        public static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            var receiver = source as ISerializationCallbackReceiver;
            if (receiver != null) receiver.OnBeforeSerialize();
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                if (source is Component && (f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Transform))) continue;
                f.SetValue(target, CloneValue(f.GetValue(source), map, 0));
            }
            if (receiver != null) ((ISerializationCallbackReceiver)target).OnAfterDeserialize();
        }

        static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
            Object uo = value as Object;
            if (!ReferenceEquals(uo, null))
            {
                object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : uo;
            }
            if (value is Delegate || depth > 10) return value;
            object existing;
            // Shared references and cycles among plain serializable objects stay shared in this
            // copy; Unity serializes such fields inline unless they are marked SerializeReference,
            // so its copy holds separate objects.
            if (!type.IsValueType && map.TryGetValue(value, out existing)) return existing;
            if (type.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(type.GetElementType(), src.Length);
                map[value] = dst;
                for (int i = 0; i < src.Length; i++) dst.SetValue(CloneValue(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(type);
                map[value] = dst;
                foreach (object item in src) dst.Add(CloneValue(item, map, depth + 1));
                return dst;
            }
            if (value is IDictionary)
            {
                IDictionary src = (IDictionary)value, dst = (IDictionary)Activator.CreateInstance(type);
                map[value] = dst;
                foreach (DictionaryEntry entry in src) dst.Add(CloneValue(entry.Key, map, depth + 1), CloneValue(entry.Value, map, depth + 1));
                return dst;
            }
            if (!type.IsSerializable && type.Assembly != typeof(Object).Assembly) return value;
            if (type.IsValueType && IsPlain(type)) return value;
            object copy = type.IsValueType ? Activator.CreateInstance(type) : Engine.NewPlain(type);
            if (!type.IsValueType) map[value] = copy;
            foreach (FieldInfo f in SerializedFields(type))
            {
                f.SetValue(copy, CloneValue(f.GetValue(value), map, depth + 1));
            }
            return copy;
        }

        static readonly Dictionary<Type, bool> s_plain = new Dictionary<Type, bool>();

        // A struct of numbers only (vectors, colours) copies as it is.
        static bool IsPlain(Type type)
        {
            bool plain;
            if (s_plain.TryGetValue(type, out plain)) return plain;
            plain = true;
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (!(ft.IsPrimitive || ft.IsEnum || (ft.IsValueType && ft != type && IsPlain(ft)))) { plain = false; break; }
            }
            s_plain[type] = plain;
            return plain;
        }
    }
}
