/*
 * Computes the signed number of milliseconds from the provider's current time to a given date,
 * with an overload that passes null through.
 */
namespace Melsano.Commons.NtpSync;

public static class TimeProviderExtensions
{
    public static long GetMillisecondsUntil(this ITimeProvider timeProvider, DateTimeOffset date)
    {
        // The result is negative when the date is already past, and the cast to long drops any
        // fractional millisecond.
        return (long)(date - timeProvider.Now).TotalMilliseconds;
    }

    public static long? GetMillisecondsUntil(this ITimeProvider timeProvider, DateTimeOffset? date)
    {
        // A missing date gives null rather than zero.
        if (!date.HasValue)
            return default;

        return timeProvider.GetMillisecondsUntil(date.Value);
    }
}
