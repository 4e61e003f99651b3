namespace Beldavik.Console
{
    /// <summary>
    /// Debug context levels
    /// </summary>
    public enum DebugLevel
    {
        /// <summary>
        /// Low is zero, so an unset field takes the lowest level.
        /// </summary>
        Low,
        Normal,
        High
    }
}
