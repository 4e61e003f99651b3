using System;
using Beldavik.Console;
using UnityEngine;

namespace Beldavik
{
    /// <summary>
    /// The in-game console. A typed line runs as a command through the parser over the game's
    /// LuaCommandModules (camera.setViewDistance(300)); "help" lists the commands and "!!" runs the
    /// last one again. Its answers go to the log. A scene load locks it when it starts and unlocks
    /// it once the loading screen is up, so no command runs while the scenes change.
    /// </summary>
    public static class DebugConsole
    {
        private static ICommandParser s_parser;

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

        /// <summary>
        /// Runs a typed line; nothing while the console is locked.
        /// </summary>
        public static void Execute(string line)
        {
            if (IsLocked)
            {
                return;
            }

            if (s_parser == null)
            {
                s_parser = new LuaCommandParser();
            }

            line = line.Trim();
            try
            {
                if (line == "help")
                {
                    Debug.Log(s_parser.PrintHelp());
                }
                else if (line == "!!")
                {
                    s_parser.RepeatLastCommand();
                }
                else
                {
                    s_parser.Run(line);
                }
            }
            catch (Exception)
            {
                Debug.LogWarning("Unknown command: " + line);
            }
        }
    }
}
