/*
 * Settings for certificate renewal alerts: a day schedule given as a comma-separated string,
 * durations with numeric views in days or hours, a batch size of 100 by default, and optional
 * subject texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class CertificateRenewalAlertConfig
    {
        public bool Enabled { get; set; }

        public string EmailScheduleDays { get; set; } = "30,15,5";
        /// <summary>
        /// Parses EmailScheduleDays on every read. Null or empty gives an empty list. Otherwise
        /// entries are trimmed, parsed, sorted from largest to smallest and deduplicated, and
        /// Distinct keeps the descending order. For example, "5, 30,5,15" gives 30, 15, 5. A
        /// non-numeric entry makes int.Parse throw when the property is read.
        /// </summary>
        public List<int> EmailScheduleDaysList
        {
            get
            {
                if(string.IsNullOrEmpty(EmailScheduleDays))
                {
                    return new List<int>();
                }

                return EmailScheduleDays
                    .Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(d => int.Parse(d.Trim()))
                    .OrderByDescending(i => i)
                    .Distinct()
                    .ToList()
                ;
            }
        }

        public string DefaultUrl { get; set; }

        public TimeSpan MaxExpiration { get; set; } = TimeSpan.FromDays(90);
        public double MaxExpirationDays
        {
            get => MaxExpiration.TotalDays;
            set => MaxExpiration = TimeSpan.FromDays(value);
        }

        public int NotificationBatchSize { get; set; } = 100;

        public TimeSpan MinNotificationPeriod { get; set; } = TimeSpan.FromHours(24);
        public double MinNotificationPeriodHours
        {
            get => MinNotificationPeriod.TotalHours;
            set => MinNotificationPeriod = TimeSpan.FromHours(value);
        }

        public string? ExpiredTodaySubject { get; set; }
        public string? ExpiredYesterdaySubject { get; set; }
        public string? ExpiredSubject { get; set; }
        public string? ExpiresTodaySubject { get; set; }
        public string? ExpiresTommorowSubject { get; set; }
        public string? ExpiresSubject { get; set; }
    }
}
