/*
 * Holds job schedules as cron-style strings, by default every ten minutes and daily at 06:00, plus
 * a thirty-minute maximum duration for the key deletion job.
 */
using System;
using Melsano.Psc.Site.Configuration;

namespace Melsano.Psc.Site.Configuration
{
    public class JobScheduleConfig
    {
        public string CheckExpirationOfCertificateNotifications { get; set; } = "*/10 * * * *";

        public string CheckKeyDeletionJob { get; set; } = "0 6 * * *";
        public TimeSpan CheckKeyDeletionJobMaxDuration { get; set; } = TimeSpan.FromMinutes(30);
    }
}
