// Replacement for the Master Audio library (DarkTonic.MasterAudio): the group of audio events that a custom
// event receiver lists (ICustomEventReceiver.GetAllEvents). The game's files use the type only.
namespace DarkTonic.MasterAudio
{
    public class AudioEventGroup
    {
    }
}
