using System;
using System.Reflection;
using System.Text;
using PixelCrushers.DialogueSystem;

namespace Beldavik.Console
{
    /// <summary>
    /// Runs console commands as Lua code on the Dialogue System's Lua. Every LuaCommandModule of the
    /// game is created once, and each of its [LuaCommand] methods is registered as module.method.
    /// </summary>
    public class LuaCommandParser : ICommandParser
    {
        private readonly StringBuilder m_help = new StringBuilder();
        private string m_lastCommand;

        public LuaCommandParser()
        {
            foreach (Type type in typeof(LuaCommandModule).Assembly.GetTypes())
            {
                if (type.IsAbstract || !type.IsSubclassOf(typeof(LuaCommandModule)))
                {
                    continue;
                }

                LuaCommandModule module = (LuaCommandModule)Activator.CreateInstance(type);
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    LuaCommandAttribute command = (LuaCommandAttribute)Attribute.GetCustomAttribute(method, typeof(LuaCommandAttribute));
                    if (command != null)
                    {
                        string name = module.Name + "." + method.Name;
                        Lua.RegisterFunction(name, module, method);
                        m_help.AppendLine(name + "(" + string.Join(", ", Array.ConvertAll(method.GetParameters(), p => p.Name)) + "): " + command.Description);
                    }
                }
            }
        }

        /// <summary>
        /// Throws when Lua can't run the command.
        /// </summary>
        public void Run(string command)
        {
            m_lastCommand = command;
            Lua.Run(command, false, true);
        }

        public void RepeatLastCommand()
        {
            if (m_lastCommand != null)
            {
                Run(m_lastCommand);
            }
        }

        public string PrintHelp()
        {
            return m_help.ToString();
        }
    }
}
