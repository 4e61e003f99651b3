// Stand-in for the Android store and sign-in plugin (not rebuilt): what its three managers share.
// Each manager is an object of the scene kept across loads, made on first use; like the plugin,
// each answers its calls through its static events on a later frame.
using System;
using System.Collections;
using UnityEngine;

internal static class GooglePlayPlugin
{
    /// <summary>Makes the manager's object, kept across scene loads.</summary>
    internal static T Create<T>() where T : MonoBehaviour
    {
        GameObject gameObject = new GameObject(typeof(T).Name);
        UnityEngine.Object.DontDestroyOnLoad(gameObject);
        return gameObject.AddComponent<T>();
    }

    /// <summary>Runs the answer on the next frame.</summary>
    internal static void Later(MonoBehaviour owner, Action answer)
    {
        owner.StartCoroutine(NextFrame(answer));
    }

    private static IEnumerator NextFrame(Action answer)
    {
        yield return null;
        answer();
    }
}
