using System;

namespace Beldavik.Console
{
    /// <summary>
    /// Marks a method of a LuaCommandModule as a console command; the description is its help text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class LuaCommandAttribute : Attribute
    {
        public string Description { get; private set; }

        public LuaCommandAttribute(string description)
        {
            Description = description;
        }
    }
}
