/*
 * Returns the next midnight in a zone. If now is 15:30 there, subtracting TimeOfDay gives 00:00
 * the same day, and adding a day gives the next 00:00 with now's offset.
 */
using System;
using Melsano.Abstractions;

namespace Melsano.AmpliaRegNg.Site;

public static class TimeProviderExtensions
{
    public static DateTimeOffset GetTodaysEnd(this ITimeProvider timeProvider, TimeZoneInfo timeZone)
    {
        var nowInTimeZone = timeProvider.Now.ToTimeZone(timeZone);
        var midnightInTimeZone = nowInTimeZone - nowInTimeZone.TimeOfDay;
        return midnightInTimeZone + TimeSpan.FromDays(1);
    }
}
