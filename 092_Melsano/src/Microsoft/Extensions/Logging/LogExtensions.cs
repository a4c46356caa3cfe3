/*
 * Adds an overload for every ILogger level that takes an EventIds value instead of an EventId, in
 * versions with and without an exception. Each one converts the enum through getEventId and passes
 * the message and args unchanged to the framework method for the same level.
 */
using Melsano.Spa.Engine.Classes;
using System;

namespace Microsoft.Extensions.Logging
{
    /// <summary>
    /// Extension methods for logging where <see cref="EventIds"/> get converted to a <see cref="EventId"/> with
    /// number = 52200 + id, and name = id.ToString().
    /// </summary>
    internal static class LogExtensions
    {
        #region ILogger.LogX with ex

        /// <summary>
        /// The EventIds value is converted before forwarding. So the call binds to the framework
        /// overload taking EventId, Exception, message and args, and does not call this method
        /// again.
        /// </summary>
        public static void LogCritical(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args)
        {
            logger.LogCritical(getEventId(eventId), ex, message, args);
        }

        public static void LogError(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args)
        {
            logger.LogError(getEventId(eventId), ex, message, args);
        }

        public static void LogWarning(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args)
        {
            logger.LogWarning(getEventId(eventId), ex, message, args);
        }

        public static void LogInformation(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args)
        {
            logger.LogInformation(getEventId(eventId), ex, message, args);
        }

        public static void LogDebug(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args)
        {
            logger.LogDebug(getEventId(eventId), ex, message, args);
        }

        public static void LogTrace(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args)
        {
            logger.LogTrace(getEventId(eventId), ex, message, args);
        }

        #endregion

        #region ILogger.LogX

        /// <summary>
        /// These six match the ones above but take no exception argument. They forward the
        /// converted id, the message and the args to the matching framework method.
        /// </summary>
        public static void LogCritical(this ILogger logger, EventIds eventId, string message = null, params object[] args)
        {
            logger.LogCritical(getEventId(eventId), message, args);
        }

        public static void LogError(this ILogger logger, EventIds eventId, string message = null, params object[] args)
        {
            logger.LogError(getEventId(eventId), message, args);
        }

        public static void LogWarning(this ILogger logger, EventIds eventId, string message = null, params object[] args)
        {
            logger.LogWarning(getEventId(eventId), message, args);
        }

        public static void LogInformation(this ILogger logger, EventIds eventId, string message = null, params object[] args)
        {
            logger.LogInformation(getEventId(eventId), message, args);
        }

        public static void LogDebug(this ILogger logger, EventIds eventId, string message = null, params object[] args)
        {
            logger.LogDebug(getEventId(eventId), message, args);
        }

        /// <summary>
        /// Trace is the lowest level. Whether anything is written depends on the logger's
        /// configured minimum level.
        /// </summary>
        public static void LogTrace(this ILogger logger, EventIds eventId, string message = null, params object[] args)
        {
            logger.LogTrace(getEventId(eventId), message, args);
        }

        #endregion

        /// <summary>
        /// The number is EngineConstants.EventIdOffset plus the enum's integer value, and the name
        /// is the enum member's name. For example, an enum value of 3 gives the offset plus 3. An
        /// undefined value gets its digits as its name, because Enum.ToString falls back to the
        /// number.
        /// </summary>
        static EventId getEventId(EventIds id)
        {
            return new EventId(Melsano.Spa.Engine.EngineConstants.EventIdOffset + (int)id, id.ToString());
        }
    }
}
