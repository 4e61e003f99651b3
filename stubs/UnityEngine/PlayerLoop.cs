// Stand-in for the Unity engine: the player loop. It keeps the live objects, wakes components
// (Awake, OnEnable, Start), runs Update and LateUpdate each frame, calls messages found by
// reflection through the class hierarchy (private ones too), and destroys objects at the end of
// the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();
        static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();

        // Set while the host builds a scene (awake deferred) or a prefab (never live).
        internal static List<GameObject> s_loading;
        internal static bool s_buildingAsset;

        // Hooks for the other parts of the stand-in (physics, animation, UI, scenes).
        internal static event Action BeforeUpdate;
        internal static event Action AfterUpdate;
        internal static event Action EndOfFrame;
        internal static event Action<Transform> Moved;

        // Objects --------------------------------------------------------------------------------

        internal static void Created(GameObject go)
        {
            if (s_buildingAsset) return;
            go.m_live = true;
            go.m_sceneHandle = SceneManager.ActiveHandle;
            s_gameObjects.Add(go);
            if (s_loading != null) s_loading.Add(go);
        }

        /// <summary>Brings a cloned hierarchy to life: registers it, then wakes what is active.</summary>
        internal static void Bring(GameObject root)
        {
            var all = new List<GameObject>();
            Collect(root, all);
            foreach (GameObject go in all)
            {
                if (s_buildingAsset) continue;
                go.m_live = true;
                go.m_sceneHandle = SceneManager.ActiveHandle;
                s_gameObjects.Add(go);
            }
            if (s_buildingAsset) return;
            if (s_loading != null) { s_loading.AddRange(all); return; }
            Wake(all);
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.m_children) Collect(child.gameObject, list);
        }

        internal static void Wake(List<GameObject> objects)
        {
            foreach (GameObject go in objects)
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToArray()) WakeComponent(c);
            }
        }

        static void WakeComponent(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || c.m_destroyed) return;
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                if (c is MonoBehaviour) Call(c, "Awake");
            }
            if (b.m_enabled && !b.m_onEnableCalled && !c.m_destroyed && c.gameObject.activeInHierarchy)
            {
                b.m_onEnableCalled = true;
                if (c is MonoBehaviour) Call(c, "OnEnable");
            }
        }

        static void DisableComponent(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || !b.m_onEnableCalled) return;
            b.m_onEnableCalled = false;
            if (c is MonoBehaviour) Call(c, "OnDisable");
        }

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.gameObject;
            if (!go.m_live || s_loading != null && s_loading.Contains(go)) return;
            if (go.activeInHierarchy) WakeComponent(c);
        }

        internal static Component CreateComponentInstance(Type type)
        {
            if (type.IsAbstract) throw new ArgumentException("Cannot add an abstract component: " + type);
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.InitSerialized(c);
            return c;
        }

        internal static object CreateScriptableInstance(Type type, bool awake)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.InitSerialized(so);
            so.name = "";
            s_scriptables.Add(so);
            if (awake) AwakeScriptable(so);
            return so;
        }

        internal static void AwakeScriptable(ScriptableObject so)
        {
            Call(so, "Awake");
            Call(so, "OnEnable");
        }

        /// <summary>A plain serializable object, made as the engine's deserializer would.</summary>
        internal static object NewPlain(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            if (active)
            {
                if (s_loading != null && s_loading.Contains(go)) return;
                Wake(all);
            }
            else
            {
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_components.ToArray())
                    {
                        DisableComponent(c);
                        if (c is MonoBehaviour) Coroutines.StopAll((MonoBehaviour)c);
                    }
                }
            }
        }

        internal static void Reparented(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now != wasActive) ActivationChanged(go, now);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (s_loading != null && s_loading.Contains(b.gameObject)) return;
            if (b.m_enabled) WakeComponent(b);
            else DisableComponent(b);
        }

        internal static void TransformMoved(Transform t)
        {
            if (Moved != null) Moved(t);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (!go.m_destroyed) yield return go;
            }
        }

        internal static IEnumerable<Object> LiveObjects(Type type)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (ScriptableObject so in s_scriptables.ToArray())
                {
                    if (!so.m_destroyed && type.IsInstanceOfType(so)) yield return so;
                }
                yield break;
            }
            foreach (GameObject go in LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c.m_destroyed || !type.IsInstanceOfType(c)) continue;
                    yield return c;
                }
            }
        }

        /// <summary>Every live component of type T on an active object, for the other parts of the stand-in.</summary>
        internal static List<T> Active<T>() where T : Component
        {
            var list = new List<T>();
            foreach (GameObject go in s_gameObjects)
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    if (!c.m_destroyed && c is T) list.Add((T)c);
                }
            }
            return list;
        }

        internal static Scene SceneOf(GameObject go)
        {
            return SceneManager.SceneFor(go.transform.root.gameObject.m_dontDestroyOnLoad ? -1 : go.m_sceneHandle);
        }

        // Destroy --------------------------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null)
            {
                foreach (Transform child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component comp in go.m_components.ToArray())
                {
                    if (active) DisableComponent(comp);
                }
                foreach (Component comp in go.m_components.ToArray()) DestroyComponent(comp);
                Transform t = go.transform;
                if (t.m_parent != null) t.m_parent.m_children.Remove(t);
                t.m_parent = null;
                go.m_destroyed = true;
                s_gameObjects.Remove(go);
            }
            else if (c != null)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c.gameObject.activeInHierarchy) DisableComponent(c);
                DestroyComponent(c);
                c.gameObject.m_components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Call(obj, "OnDisable");
                    Call(obj, "OnDestroy");
                    s_scriptables.Remove((ScriptableObject)obj);
                }
                obj.OnEngineDestroy();
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour)
            {
                Coroutines.StopAll((MonoBehaviour)c);
                Coroutines.CancelInvoke((MonoBehaviour)c, null);
                if (((Behaviour)c).m_awoken) Call(c, "OnDestroy");
            }
            c.OnEngineDestroy();
        }

        /// <summary>Destroys every object of the scenes that don't survive a load.</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || go.transform.m_parent != null || go.m_dontDestroyOnLoad) continue;
                DestroyNow(go);
            }
        }

        // The frame ------------------------------------------------------------------------------

        internal static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            SceneManager.ProcessLoads();
            RunStarts();
            if (BeforeUpdate != null) BeforeUpdate();
            ForEachBehaviour("Update");
            Coroutines.Tick(false);
            if (AfterUpdate != null) AfterUpdate();
            ForEachBehaviour("LateUpdate");
            Coroutines.Tick(true);
            if (EndOfFrame != null) EndOfFrame();
            ProcessDestroys();
        }

        internal static void RunStarts()
        {
            bool started = false;
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null || b.m_started || !b.m_awoken || !b.m_enabled || b.m_destroyed) continue;
                    if (!go.activeInHierarchy) break;
                    b.m_started = started = true;
                    object result = Call(b, "Start");
                    if (result is IEnumerator && !b.m_destroyed && go.activeInHierarchy) b.StartCoroutine((IEnumerator)result);
                }
            }
            // Behaviours that a Start created start in the same pass, before the frame's physics.
            if (started) RunStarts();
        }

        static void ForEachBehaviour(string message)
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null || !b.m_started || !b.m_enabled || b.m_destroyed || !go.activeInHierarchy) continue;
                    Call(b, message);
                }
            }
        }

        internal static void ProcessDestroys()
        {
            float now = Time.time;
            for (int i = 0; i < s_pendingDestroy.Count; i++)
            {
                var entry = s_pendingDestroy[i];
                if (entry.Value > now + 1e-5f) continue;
                s_pendingDestroy.RemoveAt(i--);
                if (entry.Key != null) DestroyNow(entry.Key);
            }
        }

        // Messages ------------------------------------------------------------------------------

        static readonly Dictionary<string, MethodInfo[]> s_methods = new Dictionary<string, MethodInfo[]>();

        /// <summary>The methods of that name, most derived first, found through the class hierarchy.</summary>
        internal static MethodInfo[] Methods(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + ":" + name;
            MethodInfo[] found;
            if (s_methods.TryGetValue(key, out found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    bool overridden = false;
                    foreach (MethodInfo seen in list)
                    {
                        if (SameParameters(seen, m)) { overridden = true; break; }
                    }
                    if (!overridden) list.Add(m);
                }
            }
            found = list.ToArray();
            s_methods[key] = found;
            return found;
        }

        static bool SameParameters(MethodInfo a, MethodInfo b)
        {
            ParameterInfo[] pa = a.GetParameters(), pb = b.GetParameters();
            if (pa.Length != pb.Length) return false;
            for (int i = 0; i < pa.Length; i++)
            {
                if (pa[i].ParameterType != pb[i].ParameterType) return false;
            }
            return true;
        }

        /// <summary>Calls a parameterless message if the object has one; exceptions are logged, as the engine does.</summary>
        internal static object Call(object target, string name)
        {
            foreach (MethodInfo m in Methods(target.GetType(), name))
            {
                if (m.GetParameters().Length == 0) return Invoke(m, target, null);
            }
            return null;
        }

        /// <summary>Calls a method by name with no argument or one, as an animation event or SendMessage would.</summary>
        internal static object CallMethod(object target, string name, object value)
        {
            object result;
            TryCall(target, name, value, out result);
            return result;
        }

        internal static bool TryCall(object target, string name, object value, out object result)
        {
            result = null;
            MethodInfo none = null, one = null;
            foreach (MethodInfo m in Methods(target.GetType(), name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0 && none == null) none = m;
                else if (ps.Length == 1 && one == null)
                {
                    Type pt = ps[0].ParameterType;
                    if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value)) one = m;
                    else if (value != null && value.GetType().IsPrimitive && pt.IsPrimitive) one = m;
                }
            }
            if (one != null && (value != null || none == null))
            {
                object arg = value;
                if (value != null && !one.GetParameters()[0].ParameterType.IsInstanceOfType(value))
                {
                    arg = Convert.ChangeType(value, one.GetParameters()[0].ParameterType);
                }
                result = Invoke(one, target, new[] { arg });
                return true;
            }
            if (none != null)
            {
                result = Invoke(none, target, null);
                return true;
            }
            return false;
        }

        /// <summary>SendMessage on one object: every component with a method of that name gets it.</summary>
        internal static bool Send(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour)) continue;
                object result;
                if (TryCall(c, name, value, out result))
                {
                    received = true;
                    if (result is IEnumerator && !c.m_destroyed && go.activeInHierarchy) ((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
                }
            }
            return received;
        }

        static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                // When the host asks for it, the exception is thrown again, wrapped with the type
                // and method name, unlike Unity, which only logs an exception from a message and
                // goes on.
                if (Host.ThrowExceptions) throw new Exception("Exception in " + target.GetType().Name + "." + m.Name, e.InnerException ?? e);
                return null;
            }
        }
    }
}
