/*
 * Kinds of input binding: buttons, and axes from mouse, digital, analog or remote sources.
 */
namespace TeamUtility.IO
{
    public enum InputType
    {
        Button,
        MouseAxis,
        DigitalAxis,
        AnalogAxis,
        RemoteAxis,
        RemoteButton
    }
}
