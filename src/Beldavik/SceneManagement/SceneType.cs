namespace Beldavik.SceneManagement
{
    /// <summary>
    /// Determines which loading type to use when loading a new scene
    /// </summary>
    public enum SceneType
    {
        /// <summary>
        /// Standard is zero, so an unset field uses the standard loading type.
        /// </summary>
        Standard, Streamed
    }
}
