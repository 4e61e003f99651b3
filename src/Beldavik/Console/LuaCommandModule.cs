namespace Beldavik.Console
{
    /// <summary>
    /// A group of console commands under one name: each public method marked [LuaCommand] is
    /// callable from the console as name.method(args), e.g. camera.setViewDistance(300).
    /// </summary>
    public abstract class LuaCommandModule
    {
        public abstract string Name { get; }
    }
}
