namespace Beldavik.Console
{
    /// <summary>
    /// Debug log levels (0 - 2)
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Ordered by severity from 0 to 2, so a minimum level can be compared numerically.
        /// </summary>
        Debug, 
        Warning, 
        Error
    }
}
