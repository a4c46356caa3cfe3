/*
 * Extension overloads let callers log with a value of the EventIds enum instead of building an
 * EventId themselves. Each overload converts the enum value through getEventId and forwards it to
 * the ILogger method of the same level in the standard logging extensions. There is one set of six
 * levels that takes an exception and one that does not. Because the class sits in the
 * Microsoft.Extensions.Logging namespace, these overloads are available wherever that namespace is
 * already imported.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Microsoft.Extensions.Logging
{
    using global::Melsano.Signer.Site.Classes;

    internal static class LogExtensions
    {
        /// <summary>
        /// The overloads from here to LogTrace attach an exception to the entry. The message
        /// defaults to null, so callers may pass only the event and the exception.
        /// </summary>
        public static void LogCritical(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args) =>
            logger.LogCritical(getEventId(eventId), ex, message, args);

        public static void LogError(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args) =>
            logger.LogError(getEventId(eventId), ex, message, args);

        public static void LogWarning(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args) =>
            logger.LogWarning(getEventId(eventId), ex, message, args);

        public static void LogInformation(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args) =>
            logger.LogInformation(getEventId(eventId), ex, message, args);

        public static void LogDebug(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args) =>
            logger.LogDebug(getEventId(eventId), ex, message, args);

        public static void LogTrace(this ILogger logger, EventIds eventId, Exception ex, string message = null, params object[] args) =>
            logger.LogTrace(getEventId(eventId), ex, message, args);


        /// <summary>
        /// The overloads from here take no exception and otherwise match the set above.
        /// </summary>
        public static void LogCritical(this ILogger logger, EventIds eventId, string message = null, params object[] args) =>
            logger.LogCritical(getEventId(eventId), message, args);

        public static void LogError(this ILogger logger, EventIds eventId, string message = null, params object[] args) =>
            logger.LogError(getEventId(eventId), message, args);

        public static void LogWarning(this ILogger logger, EventIds eventId, string message = null, params object[] args) =>
            logger.LogWarning(getEventId(eventId), message, args);

        public static void LogInformation(this ILogger logger, EventIds eventId, string message = null, params object[] args) =>
            logger.LogInformation(getEventId(eventId), message, args);

        public static void LogDebug(this ILogger logger, EventIds eventId, string message = null, params object[] args) =>
            logger.LogDebug(getEventId(eventId), message, args);

        public static void LogTrace(this ILogger logger, EventIds eventId, string message = null, params object[] args) =>
            logger.LogTrace(getEventId(eventId), message, args);

        /// <summary>
        /// The numeric id is the enum's integer value offset by 57200, so a member whose value is 3
        /// becomes event 57203. The event name is the member name; an undefined value gives its
        /// digits as the name.
        /// </summary>
        private static EventId getEventId(EventIds id) => new EventId(57200 + (int)id, id.ToString());
    }
}
