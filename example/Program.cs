// The start: the host's part of the engine. It registers the game's scenes as the build settings list them
// (BootScene.cs: the boot scene with the services and the intro, the main menu; LevelScene.cs: the vale and the
// harbour), loads the boot scene as the engine does on start, and plays the player's touches frame by frame
// (Story.cs), printing what the game does as it runs.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Host.Echo = false;
        Host.ThrowExceptions = true;
        UnityEngine.Random.seed = 7;
        // A fresh install: no saves, settings or cloud saves from an earlier run; its folder goes at the end.
        string data = Path.Combine(Path.GetTempPath(), "beldavik-example-" + Guid.NewGuid().ToString("N"));
        Host.SetPersistentDataPath(data);
        try
        {
            BootScene.Register();
            LevelScene.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Boot");
            Story.Play();
        }
        finally
        {
            if (Directory.Exists(data)) Directory.Delete(data, true);
        }
    }

    /// <summary>Prints a line of the story at the game's time.</summary>
    public static void Say(string text) { Console.WriteLine($"[{Time.time,6:0.00}s] {text}"); }

    /// <summary>Adds a component with its serialized fields set, as a scene file would hold it.</summary>
    public static T Add<T>(GameObject go, params object[] fields) where T : Component { return Set(go.AddComponent<T>(), fields); }

    /// <summary>Sets serialized fields by name, as a scene or asset file would.</summary>
    public static T Set<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2) Host.Set(target, (string)fields[i], fields[i + 1]);
        return target;
    }

    /// <summary>An asset of the type with its fields set, as the editor saves it.</summary>
    public static T Asset<T>(params object[] fields) where T : ScriptableObject { return Set(ScriptableObject.CreateInstance<T>(), fields); }

    public static GameObject Child(GameObject parent, string name, Vector3 local)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = local;
        return go;
    }

    public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>Gives each unset widget field of a screen component an object of its own under it, as its prefab
    /// holds them (a button with its label); the component's object goes under the parent.</summary>
    public static T Wire<T>(T c, Transform parent = null) where T : Component
    {
        if (parent != null) c.transform.SetParent(parent, false);
        for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (f.GetValue(c) != null || f.FieldType.Assembly != typeof(Component).Assembly
                    || !(f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))) continue;
                var go = new GameObject(f.Name, typeof(RectTransform));
                go.transform.SetParent(c.transform, false);
                f.SetValue(c, f.FieldType == typeof(GameObject) ? (object)go : go.AddComponent(f.FieldType));
                if (f.FieldType == typeof(Button)) new GameObject("Label").AddComponent<Text>().transform.SetParent(go.transform, false);
            }
        }
        return c;
    }

    /// <summary>A button under the parent whose click calls the method on the target, as the inspector wires it.</summary>
    public static Button Button(Transform parent, string name, UnityEngine.Object target, string method, object argument = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var button = go.AddComponent<Button>();
        new GameObject("Label").AddComponent<Text>().transform.SetParent(go.transform, false);
        go.GetComponentInChildren<Text>().text = name;
        Host.AddPersistentListener(button.onClick, target, method, argument);
        return button;
    }
}
