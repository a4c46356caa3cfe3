/*
 * Data shapes for date and time settings. The configuration bundles the offered time zones and
 * cultures with default settings. Input data names a zone and culture by string id, while the
 * model carries their summaries.
 */
using System;
using System.Collections.Generic;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.System;

namespace Melsano.TelreTo.Api.DateTime
{
    public class DateTimeSettingsConfiguration
    {
        public List<TimeZoneSummary> TimeZones { get; set; }

        public List<CultureSummary> Cultures { get; set; }

        public DateTimeSettingsModel DefaultSettings { get; set; }
    }

    public class DateTimeSettingsData
    {
        /// <summary>
        /// Nullable, so the format can be left unset.
        /// </summary>
        public DateTimeFormats? Format { get; set; }

        public string TimeZoneId { get; set; }

        public string CultureId { get; set; }

        public bool UseRequestCulture { get; set; }
    }

    public class DateTimeSettingsModel
    {
        public DateTimeFormats? Format { get; set; }

        public TimeZoneSummary TimeZone { get; set; }

        public CultureSummary Culture { get; set; }

        public bool UseRequestCulture { get; set; }
    }
}
