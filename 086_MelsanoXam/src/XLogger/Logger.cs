using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Collections.Generic;

namespace Melsano.Xam.XLogger
{
    /// <summary>
    /// Cross-Platform (iOS+Android) logging by Melsano.Xam.XLogger.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Exception of the last try to log. Normally not null, when logging fails.
        /// </summary>
        public static Exception LastLogException { get; private set; }

        /// <summary>
        /// Logs implementation.
        /// </summary>
        private static ICrossLogger _logger;
        /// <summary>
        /// The platform logger is created on first use, not when the type loads.
        /// </summary>
        private static ICrossLogger logger => _logger ?? (_logger = new CrossLogger());

        /// <summary>
        /// Tail of logs.
        /// </summary>
        public static LinkedList<LogItem> LogsTail { get; private set; } = new LinkedList<LogItem>();

        /// <summary>
        /// Tail of logs maximum.
        /// </summary>
        public static Int32 LogsTailLimit { get; set; } = 500;

        /// <summary>
        /// Logs error.
        /// </summary>
        /// <param name="message">Message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(String message)
        {
            log(LogLevels.Error, null, message);
        }

        /// <summary>
        /// Logs error.
        /// </summary>
        /// <param name="exception">Exception.</param>
        /// <param name="message">Message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(Exception exception, String message)
        {
            log(LogLevels.Error, exception, message);
        }

        /// <summary>
        /// Logs warning.
        /// </summary>
        /// <param name="message">Message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warn(String message)
        {
            log(LogLevels.Warn, null, message);
        }

        /// <summary>
        /// Logs warning.
        /// </summary>
        /// <param name="exception">Exception.</param>
        /// <param name="message">Message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warn(Exception exception, String message)
        {
            log(LogLevels.Warn, exception, message);
        }

        /// <summary>
        /// Logs information.
        /// </summary>
        /// <param name="message">Message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(String message)
        {
            log(LogLevels.Info, null, message);
        }

        /// <summary>
        /// Logs information.
        /// </summary>
        /// <param name="exception">Exception.</param>
        /// <param name="message">Message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(Exception exception, String message)
        {
            log(LogLevels.Info, exception, message);
        }

        /// <summary>
        /// Logs debug info.
        /// </summary>
        /// <param name="message">Message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Debug(String message)
        {
            log(LogLevels.Debug, null, message);
        }

        /// <summary>
        /// Logs debug info.
        /// </summary>
        /// <param name="exception">Exception.</param>
        /// <param name="message">Message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Debug(Exception exception, String message)
        {
            log(LogLevels.Debug, exception, message);
        }

        /// <summary>
        /// Logs trace info.
        /// </summary>
        /// <param name="message">Message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trace(String message)
        {
            log(LogLevels.Trace, null, message);
        }

        /// <summary>
        /// Logs trace info.
        /// </summary>
        /// <param name="exception">Exception.</param>
        /// <param name="message">Message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trace(Exception exception, String message)
        {
            log(LogLevels.Trace, exception, message);
        }

        /// <summary>
        /// Logs report.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void log(LogLevels level, Exception exception, String message)
        {
            var s = new StackTrace();
            // Frame 0 is this method, frame 1 is the public level method, and frame 2 is its
            // caller. This holds only when log is reached directly from those wrappers, and
            // NoInlining keeps each frame in place.
            var s2 = s.GetFrame(2);
            var frame = s2.GetMethod();
            var source = $"{frame.DeclaringType.FullName}.{frame.Name}";
            // The time is taken before waiting on the lock, so it records when the call was made
            // rather than when the lock was won.
            var time = DateTimeOffset.Now;

            // Locking the list itself guards the history. Readers of LogsTail must lock the same
            // object to see a consistent list.
            lock (LogsTail)
            {
                // Trimming happens before the add, so the history can hold LogsTailLimit + 1
                // entries. With a limit of 500 it keeps 501. If the limit is lowered, several old
                // entries are dropped in one call.
                while (LogsTail.Count > LogsTailLimit)
                    LogsTail.RemoveFirst();

                LogsTail.AddLast(
                    new LogItem
                    {
                        Level = level,
                        Exception = exception,
                        Message = message,
                        Source = source,
                        Timestamp = time,
                    });
            }

            // The history entry above keeps the message and the exception apart. Only the text
            // sent to the platform log gets the exception appended.
            if (exception != null)
                message += $"\r\nException:\r\n{exception}";

            // Only a failure in the platform logger is caught. Each new failure overwrites the
            // previous one, and a later success does not clear it.
            try
            {
                logger.Log(level, time, source, message);
            }
            catch (Exception ex)
            {
                LastLogException = ex;
            }
        }
    }
}
