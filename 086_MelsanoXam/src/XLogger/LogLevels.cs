namespace Melsano.Xam.XLogger
{
    /// <summary>
    /// Levels of logging.
    /// </summary>
    public enum LogLevels
    {
        /// <summary>
        /// Values rise with severity, from Trace to Error.
        /// </summary>
        Trace = 0,
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
    }
}
