// The start: the host's part of the engine. It builds the scene as the engine would load it, from the
// game's own components set up by their serialized fields, steps the frames and prints what happens.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Program
{
    /// <summary>Adds a component with its serialized fields set, as a scene file would hold it.</summary>
    public static T Add<T>(GameObject go, params object[] fields) where T : MonoBehaviour
    {
        var c = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2) Host.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    public static void Report(MonoBehaviour c, string eventField, string text)
    {
        Host.Get<UnityEvent>(c, eventField).AddListener(() => Console.WriteLine($"[{Time.time:0.00}s] {text}"));
    }

    public static void Main()
    {
        Host.Echo = true;
        Host.SetPersistentDataPath(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "beldavik-example"));
        BootScene.Run();
        MenuScene.Run();
        TweenScene.Run();
        EngineScene.Run();
        MusicScene.Run();
        BulletCameraScene.Run();
        ThirdPartyScene.Run();
        AIScene.Run();
        CombatScene.Run();
        AIEnemyScene.Run();
        SaveScene.Run();
        SkillScene.Run();
        QuestScene.Run();
        ItemScene.Run();
        HorseScene.Run();
        OnlineScene.Run();
    }
}
