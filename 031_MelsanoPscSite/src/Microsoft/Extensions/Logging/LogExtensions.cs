/*
 * Adds ILogger overloads that take the app's EventIds enum instead of an EventId, with two per log
 * level: one with an exception and one without. Each overload converts the enum through getEventId
 * and forwards to the standard Microsoft.Extensions.Logging method of the same level, so every
 * event logged this way carries a numeric id and a readable name.
 */
using Melsano.Psc.Site.Classes;

namespace Microsoft.Extensions.Logging;

internal static class LogExtensions
{
	/// <summary>
	/// The message may be left out; it is then forwarded as null.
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

	/// <summary>
	/// Overloads without an exception; they are chosen when the argument after the event id is a
	/// string rather than an Exception.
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
	/// The id is Constants.EventIdOffset plus the enum's integer value, and the name is the
	/// member's name. For example, if the offset were 1000 and the member's value 5, the id would
	/// be 1005.
	/// </summary>
	private static EventId getEventId(EventIds id)
	{
		return new(Constants.EventIdOffset + (int)id, id.ToString());
	}
}
