using System;

namespace Melsano.Xam.XLogger
{
    /// <summary>
    /// Log item.
    /// </summary>
    public class LogItem
    {
        /// <summary>
        /// Timestamp.
        /// </summary>
        public DateTimeOffset Timestamp { get; internal set; }

        /// <summary>
        /// Log level.
        /// </summary>
        public LogLevels Level { get; internal set; }

        /// <summary>
        /// Source (Type+Method).
        /// </summary>
        public String Source { get; internal set; }

        /// <summary>
        /// Message text.
        /// </summary>
        public String Message { get; internal set; }

        /// <summary>
        /// Exception (may be null).
        /// </summary>
        public Exception Exception { get; internal set; }
    }
}
