// Stand-in for the Unity engine: scenes loaded by name. A load destroys the old scene's objects
// (those kept by DontDestroyOnLoad stay), runs the builder the host registered under that name and
// raises sceneLoaded; an unknown name is logged as a loading failure.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal float m_progress;
        internal bool m_done;

        public bool isDone { get { return m_done; } }
        public float progress { get { return m_progress; } }

        internal static AsyncOperation Done() { return new AsyncOperation { m_progress = 1f, m_done = true }; }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists in this stub, and Load always replaces the open scene; Unity's
    /// LoadSceneMode also has Additive, which loads a scene beside the scenes already open.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        internal string m_name;

        public string name { get { return m_name; } }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        static int s_handle = 1;
        static string s_activeName = "";

        class PendingLoad
        {
            public string name;
            public AsyncOperation op;
            public int framesLeft;
        }

        static readonly List<PendingLoad> s_pending = new List<PendingLoad>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static int ActiveHandle { get { return s_handle; } }

        internal static Scene SceneFor(int handle)
        {
            if (handle == -1) return new Scene { m_name = "DontDestroyOnLoad" };
            return new Scene { m_name = handle == s_handle ? s_activeName : "" };
        }

        public static Scene GetActiveScene() { return new Scene { m_name = s_activeName }; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        /// <summary>The scene loads at the start of the next frame, as the engine does.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!s_builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            }
            // An unknown name is queued anyway, so on the next frame Load unloads the current
            // scene, makes the unknown name the active one and raises sceneLoaded; in Unity the
            // failed load leaves the open scene as it was.
            s_pending.Add(new PendingLoad { name = sceneName, framesLeft = 0 });
        }

        /// <summary>The scene loads over the next frames; an unknown scene gives null, as the engine does.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!s_builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            s_pending.Add(new PendingLoad { name = sceneName, op = op, framesLeft = 2 });
            return op;
        }

        internal static void ProcessLoads()
        {
            foreach (PendingLoad load in s_pending.ToArray())
            {
                if (load.framesLeft > 0)
                {
                    load.framesLeft--;
                    if (load.op != null) load.op.m_progress = load.framesLeft == 0 ? 0.9f : 0.5f;
                    continue;
                }
                s_pending.Remove(load);
                Load(load.name);
                if (load.op != null)
                {
                    load.op.m_progress = 1f;
                    load.op.m_done = true;
                }
            }
        }

        static void Load(string sceneName)
        {
            Engine.UnloadScene();
            s_handle++;
            s_activeName = sceneName;
            Action build;
            if (s_builders.TryGetValue(sceneName, out build)) Host.Load(build);
            if (sceneLoaded != null) sceneLoaded(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}
