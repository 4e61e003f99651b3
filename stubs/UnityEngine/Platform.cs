// Stand-in for the Unity engine: the platform, written from the game's calls. Screen (the window's
// size and the display's resolution), Input (the mouse fed by the host: see Host.Platform.cs),
// KeyCode, and the immediate-mode GUI (GUI, GUILayout), which draws nothing but records the buttons
// drawn and answers the one the host presses. OnGUI is run by the host, not by the frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Screen --------------------------------------------------------------------------------------

    public struct Resolution
    {
        private int m_width;
        private int m_height;
        private int m_refreshRate;

        public int width { get { return m_width; } set { m_width = value; } }
        public int height { get { return m_height; } set { m_height = value; } }
        public int refreshRate { get { return m_refreshRate; } set { m_refreshRate = value; } }

        public override string ToString() { return m_width + " x " + m_height + " @ " + m_refreshRate + "Hz"; }
    }

    public static class Screen
    {
        static Resolution s_display = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        static int s_width = 1920;
        static int s_height = 1080;
        static bool s_fullScreen = true;

        /// <summary>The width of the game's window in pixels.</summary>
        public static int width { get { return s_width; } }

        /// <summary>The height of the game's window in pixels.</summary>
        public static int height { get { return s_height; } }

        public static bool fullScreen
        {
            get { return s_fullScreen; }
            set { s_fullScreen = value; }
        }

        /// <summary>The display's resolution; it does not follow SetResolution (the host sets it).</summary>
        public static Resolution currentResolution { get { return s_display; } }

        /// <summary>Changes the window's size and mode; the display keeps its resolution.</summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            s_width = width;
            s_height = height;
            s_fullScreen = fullscreen;
        }

        internal static void SetDisplay(int width, int height, int refreshRate)
        {
            s_display = new Resolution { width = width, height = height, refreshRate = refreshRate };
            s_width = width;
            s_height = height;
        }
    }

    // Input ---------------------------------------------------------------------------------------

    /// <summary>Keys by name: printable ones numbered by their ASCII character, the others after 255.</summary>
    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        F5 = 264, F6 = 265, F7 = 266, F8 = 267, F10 = 269, F11 = 270, F12 = 271,
        Mouse0 = 280,
    }

    /// <summary>Keys and mouse as the host feeds them (it feeds the mouse's position and left button). A key pressed
    /// goes down for the next frame (GetKeyDown holds in that frame only).</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_tapped = new HashSet<KeyCode>();
        static Vector3 s_mousePosition;

        static Input()
        {
            Engine.EndOfFrame += EndFrame;
        }

        public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(MouseKey(button)); }

        /// <summary>The mouse position in pixels, from the bottom left of the window.</summary>
        public static Vector3 mousePosition { get { return s_mousePosition; } }

        static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index " + button);
            return KeyCode.Mouse0 + button;
        }

        internal static void Hold(KeyCode key)
        {
            if (s_held.Add(key)) s_down.Add(key);
        }

        internal static void Release(KeyCode key)
        {
            s_held.Remove(key);
        }

        /// <summary>Down in the next frame, released at its end.</summary>
        internal static void Tap(KeyCode key)
        {
            Hold(key);
            s_tapped.Add(key);
        }

        internal static void SetMouse(Vector3 position, bool button0)
        {
            s_mousePosition = position;
            if (button0) Hold(KeyCode.Mouse0);
            else Release(KeyCode.Mouse0);
        }

        static void EndFrame()
        {
            s_down.Clear();
            foreach (KeyCode key in s_tapped) s_held.Remove(key);
            s_tapped.Clear();
        }
    }

    // GUI -----------------------------------------------------------------------------------------

    /// <summary>A layout option (a fixed width or height); not applied.</summary>
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public static class GUI
    {
        // The labels of the buttons drawn in the current (or last) pass.
        internal static readonly List<string> s_buttons = new List<string>();

        // The label of the button the host presses in the next pass, and whether it was answered.
        internal static string s_pressed;
        internal static bool s_answered;

        /// <summary>Draws nothing; true in the pass where the host presses the button with this label.</summary>
        public static bool Button(Rect position, string text) { return Pressed(text); }

        internal static bool Pressed(string text)
        {
            s_buttons.Add(text);
            if (s_answered || s_pressed == null || s_pressed != text) return false;
            s_answered = true;
            return true;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

        /// <summary>Starts a scroll view; the position is given back as it is (nobody scrolls).</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }

        public static void EndScrollView() { }

        public static void Space(float pixels) { }

        /// <summary>Draws nothing; true in the pass where the host presses the button with this label.</summary>
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Pressed(text); }
    }
}
