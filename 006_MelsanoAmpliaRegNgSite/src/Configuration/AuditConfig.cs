/*
 * Audit settings: AuditWarningAdvance defaults to 7 days and can be set as a day count, so 2.5
 * stores 2 days 12 hours. ScanAppUrl is a plain string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Grant.Id.Client;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class AuditConfig
    {
        public TimeSpan AuditWarningAdvance { get; set; } = TimeSpan.FromDays(7);

        public double AuditWarningAdvanceDays
        {
            get => AuditWarningAdvance.TotalDays;
            set => AuditWarningAdvance = TimeSpan.FromDays(value);
        }

        public string ScanAppUrl { get; set; }
    }
}
