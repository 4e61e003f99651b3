/*
 * Runs typed console commands, replays the last one and returns help text.
 */
namespace Beldavik.Console
{
    public interface ICommandParser
    {
        void Run(string command);
        void RepeatLastCommand();
        string PrintHelp();
    }
}
