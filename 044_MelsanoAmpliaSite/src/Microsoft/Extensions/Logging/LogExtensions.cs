/*
 * Adds ILogger overloads that take the application's EventIds enum instead of a framework EventId.
 * Each forwards to the Microsoft.Extensions.Logging method of the same level. Every level has one
 * overload with an exception and one without, and getEventId builds the EventId that is actually
 * logged. A further LogTrace overload writes paging search parameters as structured fields.
 */
using Melsano.Amplia.Site.Classes;
using Melsano.Spa.Api;

namespace Microsoft.Extensions.Logging;

internal static class LogExtensions
{
    /// <summary>
    /// Calls LoggerExtensions by class name, so the call reaches the framework overload that takes
    /// an EventId rather than one in this class; message and args pass through as a template and
    /// its values.
    /// </summary>
    public static void LogCritical(this ILogger logger, EventIds eventId, Exception ex, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogCritical(logger, getEventId(eventId), ex, message, args);
    }

    public static void LogError(this ILogger logger, EventIds eventId, Exception ex, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogError(logger, getEventId(eventId), ex, message, args);
    }

    public static void LogWarning(this ILogger logger, EventIds eventId, Exception ex, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogWarning(logger, getEventId(eventId), ex, message, args);
    }

    public static void LogInformation(this ILogger logger, EventIds eventId, Exception ex, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogInformation(logger, getEventId(eventId), ex, message, args);
    }

    public static void LogDebug(this ILogger logger, EventIds eventId, Exception ex, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogDebug(logger, getEventId(eventId), ex, message, args);
    }

    public static void LogTrace(this ILogger logger, EventIds eventId, Exception ex, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogTrace(logger, getEventId(eventId), ex, message, args);
    }

    /// <summary>
    /// Overloads without an exception; a call that passes an exception binds to the overloads
    /// above.
    /// </summary>
    public static void LogCritical(this ILogger logger, EventIds eventId, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogCritical(logger, getEventId(eventId), message, args);
    }

    public static void LogError(this ILogger logger, EventIds eventId, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogError(logger, getEventId(eventId), message, args);
    }

    public static void LogWarning(this ILogger logger, EventIds eventId, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogWarning(logger, getEventId(eventId), message, args);
    }

    public static void LogInformation(this ILogger logger, EventIds eventId, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogInformation(logger, getEventId(eventId), message, args);
    }

    public static void LogDebug(this ILogger logger, EventIds eventId, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogDebug(logger, getEventId(eventId), message, args);
    }

    public static void LogTrace(this ILogger logger, EventIds eventId, string? message = null, params object?[] args)
    {
        LoggerExtensions.LogTrace(logger, getEventId(eventId), message, args);
    }

    public static void LogTrace(this ILogger logger, PaginatedSearchParams? searchParams)
    {
        // Each value is read with null propagation, so a null searchParams logs null in every
        // placeholder instead of throwing.
        LoggerExtensions.LogTrace(
            logger,
            "PaginatedSearchParams -- query: {SearchQuery}, offset: {SearchOffset}, limit: {SearchLimit}, order: {SearchOrder}",
            searchParams?.Q,
            searchParams?.Offset,
            searchParams?.Limit,
            searchParams?.Order
        );
    }

    /// <summary>
    /// The numeric id is the enum value shifted by Constants.EventIdOffset, and the name is the
    /// member name. For example, an offset of 1000 and a member with value 5 give id 1005.
    /// </summary>
    private static EventId getEventId(EventIds id)
    {
        return new EventId(Constants.EventIdOffset + (int)id, id.ToString());
    }
}
