using System.Collections.Concurrent;
using NLog;

namespace Melsano.Pki.NLogConnector
{
    /// <summary>
    /// Implements <see cref="ILogger"/> to log via NLog.
    /// </summary>
    public class NLogLogger : ILogger {
        private ConcurrentDictionary<string, Logger> loggers;

        /// <summary>
        /// Configure PkiConfig.Logger to log to NLog.
        /// </summary>
        /// <example>
        /// Call it at the beginning of your application, before doing any PKI operation.
        /// <code>
        /// Melsano.Pki.NLogConnector.NLogLogger.Configure();
        /// </code>
        /// Alternatively, you can directly assign the logger:
        /// <code>
        /// PkiConfig.Logger = new Melsano.Pki.NLogConnector.NLogLogger();
        /// </code>
        /// </example>
        public static void Configure() {
            // Replaces whatever logger PkiConfig held, so calling it again swaps in a fresh
            // instance with an empty cache.
            PkiConfig.Logger = new NLogLogger();
        }

        /// <summary>
        /// Create a new instance of this class. Prefer using the static function Configure() instead.
        /// </summary>
        public NLogLogger() {
            loggers = new ConcurrentDictionary<string, Logger>();
        }

        /// <summary>
        /// Log a message
        /// </summary>
        /// <param name="level">The log level</param>
        /// <param name="message">The message</param>
        /// <param name="source">The source. Usually the callign class name.</param>
        public void Log(LogLevels level, string message, string source) {
            // Caches one NLog logger per source name, so repeated calls from the same source reuse
            // it. ConcurrentDictionary allows calls from several threads; GetOrAdd throws on a
            // null source.
            var logger = loggers.GetOrAdd(source, (s) => LogManager.GetLogger(s));
            logger.Log(translateLogLevel(level), message);
        }

        /// <summary>
        /// Flush pending log tasks
        /// </summary>
        public void Flush() {
            LogManager.Flush();
        }

        /// <summary>
        /// Maps the toolkit's severity onto NLog's levels; any level without its own case is logged
        /// as Info.
        /// </summary>
        private LogLevel translateLogLevel(LogLevels level) {
            switch (level) {
                case LogLevels.Trace:
                    return LogLevel.Trace;
                case LogLevels.Info:
                    return LogLevel.Info;
                case LogLevels.Warning:
                    return LogLevel.Warn;
                case LogLevels.Error:
                    return LogLevel.Error;
                // Unlisted values, including any DEBUG-style level, fall back to Info rather than
                // being dropped.
                default:
                    return LogLevel.Info;
            }
        }
    }
}
