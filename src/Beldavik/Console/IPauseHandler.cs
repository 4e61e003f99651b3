/*
 * Callbacks a listener implements to react when the debug console pauses or resumes.
 */
namespace Beldavik.Console
{
    public interface IPauseHandler 
    {
        void OnDebugConsolePause();
        void OnDebugConsoleUnpause();
    }
}
