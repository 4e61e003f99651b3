namespace Beldavik
{
    /// <summary>
    /// The in-game console's lock: a scene load locks it when it starts and unlocks it once the
    /// loading screen is up, so no command runs while the scenes change.
    /// </summary>
    public static class DebugConsole
    {
        public static bool IsLocked { get; private set; }

        /// <param name="open">Whether the console may stay open while locked; scene loads close it.</param>
        public static void Lock(bool open)
        {
            IsLocked = true;
        }

        public static void Unlock()
        {
            IsLocked = false;
        }
    }
}
