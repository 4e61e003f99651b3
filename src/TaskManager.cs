using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for objects that cannot run their own (assets such as skill ranks), on a hidden
/// object kept across scene loads.
/// </summary>
public static class TaskManager
{
    private class TaskRunner : MonoBehaviour { }

    private static TaskRunner s_runner;

    public static TaskHandle StartTask(IEnumerator routine)
    {
        if (s_runner == null)
        {
            GameObject go = new GameObject("[TaskManager]");
            Object.DontDestroyOnLoad(go);
            s_runner = go.AddComponent<TaskRunner>();
        }

        return new TaskHandle(s_runner, routine);
    }
}
