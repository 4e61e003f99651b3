using System;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on an empty scene; the engine's log stays quiet unless a test reads it.</summary>
public abstract class SceneTest : IDisposable
{
    protected SceneTest()
    {
        Host.Echo = false;
        Host.Reset();
        Host.Logs.Clear();
    }

    public virtual void Dispose() { Host.Reset(); }

    /// <summary>Adds a component with its serialized fields set by name, as a scene file would hold it.</summary>
    protected static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        var c = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2) Host.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    /// <summary>A trigger box of the given size at a world position, under the parent if one is given.</summary>
    protected static GameObject Box(string name, Vector3 position, Vector3 size, Transform parent = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return go;
    }

    /// <summary>Counts the times a serialized UnityEvent of the component is raised.</summary>
    protected static Func<int> Count(object component, string eventField)
    {
        int n = 0;
        Host.Get<UnityEvent>(component, eventField).AddListener(() => n++);
        return () => n;
    }

    /// <summary>Equal as the engine compares vectors (within a small distance).</summary>
    protected static void Near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, "expected " + expected + ", got " + actual); }

    protected static AnimationCurve Linear() { return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)); }
}
