// The host's part of the engine's stand-in, for the platform, rendering, audio and web: not the
// engine's API, but what the player's devices and the editor's assets would give. Keys and mouse
// for Input, the OnGUI pass and its buttons, the display's resolution, a terrain's ground height,
// the assets the game only receives (materials, audio clips, text files), and a wait for the web
// requests in flight.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public static partial class Host
    {
        // Input ---------------------------------------------------------------------------------

        /// <summary>Presses the key for the next frame: GetKeyDown and GetKey hold in it.</summary>
        public static void PressKey(KeyCode key) { Input.Tap(key); }

        /// <summary>Moves the mouse (pixels from the bottom left) and holds or lets go its left button.</summary>
        public static void SetMouse(Vector3 position, bool button0) { Input.SetMouse(position, button0); }

        // GUI -----------------------------------------------------------------------------------

        /// <summary>Runs one OnGUI pass: OnGUI on every enabled script of an active object that has it, once.</summary>
        public static void OnGUI()
        {
            GUI.s_buttons.Clear();
            foreach (MonoBehaviour script in Engine.Active<MonoBehaviour>())
            {
                if (!script.m_enabled || script.m_destroyed || !script.gameObject.activeInHierarchy) continue;
                if (Engine.Methods(script.GetType(), "OnGUI").Length == 0) continue;
                Engine.Call(script, "OnGUI");
            }
        }

        /// <summary>Runs an OnGUI pass in which the first button drawn with this label returns true; tells whether one was.</summary>
        public static bool PressGUIButton(string label)
        {
            GUI.s_pressed = label;
            GUI.s_answered = false;
            try
            {
                OnGUI();
                return GUI.s_answered;
            }
            finally
            {
                GUI.s_pressed = null;
                GUI.s_answered = false;
            }
        }

        /// <summary>The labels of the buttons drawn in the last OnGUI pass, in order.</summary>
        public static IList<string> GUIButtons { get { return new List<string>(GUI.s_buttons).AsReadOnly(); } }

        // Display -------------------------------------------------------------------------------

        /// <summary>Sets the display's resolution (Screen.currentResolution) and the window to its size, as a player
        /// starting on that display would. The default is 1920 x 1080 at 60 Hz.</summary>
        public static void SetDisplayResolution(int width, int height, int refreshRate = 60)
        {
            Screen.SetDisplay(width, height, refreshRate);
        }

        // Terrain -------------------------------------------------------------------------------

        /// <summary>Gives the terrain its ground: the world height at (x, z). Null makes it flat at its own height.</summary>
        public static void SetTerrainHeight(Terrain terrain, Func<float, float, float> worldHeight)
        {
            terrain.m_height = worldHeight;
        }

        // Assets --------------------------------------------------------------------------------

        /// <summary>A material asset of that name (white), as the editor would have made.</summary>
        public static Material NewMaterial(string name) { return new Material(name); }

        /// <summary>An audio clip asset of that name and length in seconds (silent).</summary>
        public static AudioClip NewAudioClip(string name, float length) { return new AudioClip(name, length); }

        /// <summary>A text asset of that name holding the text (as UTF-8).</summary>
        public static TextAsset NewTextAsset(string name, string text)
        {
            return new TextAsset(name, Encoding.UTF8.GetBytes(text ?? ""));
        }

        // Web -----------------------------------------------------------------------------------

        /// <summary>Blocks until every WWW in flight is done or the seconds (real time) are over; tells whether all are
        /// done. Frames run as fast as the host steps them, so a request may need this before the next frames.</summary>
        public static bool WaitForWeb(float timeoutSeconds = 30f)
        {
            return WWW.WaitAll(TimeSpan.FromSeconds(timeoutSeconds));
        }
    }
}
