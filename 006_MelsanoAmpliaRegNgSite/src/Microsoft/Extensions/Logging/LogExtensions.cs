/*
 * Lets callers log with an EventIds enum value instead of building an EventId themselves. Every
 * overload forwards its message, arguments and optional exception to the matching ILogger
 * extension from Microsoft.Extensions.Logging, after getEventId turns the enum value into an
 * EventId. There is one pair of overloads for each level from Trace to Critical: one with an
 * exception and one without.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Microsoft.Extensions.Logging;
using System;

namespace Microsoft.Extensions.Logging;

internal static class LogExtensions
{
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

    /// <summary>
    /// A call such as logger.LogError(id, "text", value) binds to this overload, because a string
    /// cannot convert to Exception.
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

    public static void LogTrace(this ILogger logger, EventIds eventId, string message = null, params object[] args)
    {
        logger.LogTrace(getEventId(eventId), message, args);
    }

    /// <summary>
    /// The numeric id is the enum value plus 57200, and the name is the enum member's name. For
    /// example, a member with value 3 logs as id 57203. A value that is not a defined member keeps
    /// its number as its name.
    /// </summary>
    private static EventId getEventId(EventIds id)
    {
        var count = 57200;
        return new EventId((int)id + count, id.ToString());
    }
}
