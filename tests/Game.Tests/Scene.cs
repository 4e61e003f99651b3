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
