/*
 * Describes business hours in a configured time zone; TimeZoneConverter resolves the ID, so a
 * Windows ID like the default works across platforms.
 */
using System;

namespace Melsano.Signer.Site.Configuration
{
    public class BusinessHoursConfig
    {
        public int StartHour { get; set; } = 8;
        public int EndHour { get; set; } = 18;
        public bool IsWeekendBusinessDays { get; set; }
        public string TimeZoneId { get; set; } = "E. South America Standard Time";
        public TimeZoneInfo TimeZone => TimeZoneConverter.TZConvert.GetTimeZoneInfo(TimeZoneId);

        public bool IsNowBusinessHour()
        {
            var now = TimeZoneInfo.ConvertTime(DateTimeOffset.Now, TimeZone);
            if (!IsWeekendBusinessDays && (now.DayOfWeek == DayOfWeek.Saturday || now.DayOfWeek == DayOfWeek.Sunday))
            {
                return false;
            }
            // Only the hour is compared, so with 8 and 18 any time from 08:00 through 18:59
            // counts.
            return now.Hour >= StartHour && now.Hour <= EndHour;
        }
    }
}
