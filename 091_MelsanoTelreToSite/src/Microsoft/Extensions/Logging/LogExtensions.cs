/*
 * Wraps the standard ILogger extension methods so that callers pass an EventIds enum value instead
 * of an EventId. Every overload converts the value through one mapping and forwards the message,
 * the arguments and, where given, the exception. There are two families, one with an Exception
 * parameter and one without, each with a method per log level plus a general Log that takes the
 * level. The CA2254 warning is disabled because the message template arrives as a parameter rather
 * than as a literal.
 */
using Melsano.TelreTo.Site.Classes;

namespace Microsoft.Extensions.Logging;

#pragma warning disable CA2254 // Template should be a static expression

internal static class LogExtensions
{
    /// <summary>
    /// Event ids are offset by 52500 and take the enum member name as their event name; for
    /// example, a member with value 7 logs as id 52507.
    /// </summary>
    static EventId getEventId(EventIds id)
    {
        return new EventId(52500 + (int)id, id.ToString());
    }

    /// <summary>
    /// The ex parameter is nullable, so a null exception is forwarded unchanged to the underlying
    /// logger.
    /// </summary>
    public static void Log(this ILogger logger, LogLevel logLevel,
        EventIds eventId, Exception? ex, string? message = null, params object?[] args) =>
        logger.Log(logLevel, getEventId(eventId), ex, message, args);

    public static void LogCritical(this ILogger logger,
        EventIds eventId, Exception? ex, string? message = null, params object?[] args) =>
        logger.LogCritical(getEventId(eventId), ex, message, args);

    public static void LogError(this ILogger logger,
        EventIds eventId, Exception? ex, string? message = null, params object?[] args) =>
        logger.LogError(getEventId(eventId), ex, message, args);

    public static void LogWarning(this ILogger logger,
        EventIds eventId, Exception? ex, string? message = null, params object?[] args) =>
        logger.LogWarning(getEventId(eventId), ex, message, args);

    public static void LogInformation(this ILogger logger,
        EventIds eventId, Exception? ex, string? message = null, params object?[] args) =>
        logger.LogInformation(getEventId(eventId), ex, message, args);

    public static void LogDebug(this ILogger logger,
        EventIds eventId, Exception? ex, string? message = null, params object?[] args) =>
        logger.LogDebug(getEventId(eventId), ex, message, args);

    public static void LogTrace(this ILogger logger,
        EventIds eventId, Exception? ex, string? message = null, params object?[] args) =>
        logger.LogTrace(getEventId(eventId), ex, message, args);

    /// <summary>
    /// These overloads take no exception and forward to the ILogger extensions that accept only an
    /// EventId, a message and arguments.
    /// </summary>
    public static void Log(this ILogger logger
        , LogLevel logLevel, EventIds eventId, string? message = null, params object?[] args) =>
        logger.Log(logLevel, getEventId(eventId), message, args);

    public static void LogCritical(this ILogger logger,
        EventIds eventId, string? message = null, params object?[] args) =>
        logger.LogCritical(getEventId(eventId), message, args);

    public static void LogError(this ILogger logger,
        EventIds eventId, string? message = null, params object?[] args) =>
        logger.LogError(getEventId(eventId), message, args);

    public static void LogWarning(this ILogger logger,
        EventIds eventId, string? message = null, params object?[] args) =>
        logger.LogWarning(getEventId(eventId), message, args);

    public static void LogInformation(this ILogger logger,
        EventIds eventId, string? message = null, params object?[] args) =>
        logger.LogInformation(getEventId(eventId), message, args);

    public static void LogDebug(this ILogger logger,
        EventIds eventId, string? message = null, params object?[] args) =>
        logger.LogDebug(getEventId(eventId), message, args);

    public static void LogTrace(this ILogger logger,
        EventIds eventId, string? message = null, params object?[] args) =>
        logger.LogTrace(getEventId(eventId), message, args);
}
