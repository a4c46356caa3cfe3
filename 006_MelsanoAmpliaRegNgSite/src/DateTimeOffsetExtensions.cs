/*
 * Formats and shifts DateTimeOffset values: display text with the offset, calendar periods and
 * time-zone conversion.
 */
using Melsano.Spa.Engine.Configuration;
using System;

namespace Melsano.AmpliaRegNg.Site
{
    public static class DateTimeOffsetExtensions
    {
        public static string ToDateTimeGmtString(this DateTimeOffset dateTimeOffset)
        {
            // "g" is the culture's short date and time, and "%z" is the offset in hours without a
            // leading zero, so a -03:00 value ends in "GMT-3".
            return $"{dateTimeOffset:g} GMT{dateTimeOffset:%z}";
        }

        public static DateTimeOffset AddPeriod(this DateTimeOffset dateTimeOffset, Period period)
        {
            // Years, then months, then days: January 31 plus one month clamps to the end of
            // February before the days are added.
            return dateTimeOffset.AddYears(period.Years).AddMonths(period.Months).AddDays(period.Days);
        }

        public static DateTimeOffset ToTimeZone(this DateTimeOffset dateTimeOffset, TimeZoneInfo timeZone)
        {
            // A null time zone converts to UTC.
            return TimeZoneInfo.ConvertTime(dateTimeOffset, timeZone ?? TimeZoneInfo.Utc);
        }

        public static DateTimeOffset ToDefaultTimeZone(this DateTimeOffset dateTimeOffset, GeneralConfig generalConfig)
        {
            return dateTimeOffset.ToTimeZone(generalConfig.GetDefaultTimeZoneInfo());
        }

    }
}
