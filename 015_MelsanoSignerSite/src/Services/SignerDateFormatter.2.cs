/*
 * Converts and formats dates in a time zone picked from configuration. GetTimeZoneId uses the
 * current identifier handler's zone unless automatic time zones are disabled, in which case it
 * uses the general default zone. The other two methods both go through that choice.
 */
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using System;

namespace Melsano.Signer.Site.Services
{
    public class SignerDateFormatter
    {
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        public SignerDateFormatter(IOptions<AppGeneralConfig> appGeneralConfig, IdentifierHandlerProvider identifierHandlerProvider, IOptions<GeneralConfig> generalConfig)
        {
            this.appGeneralConfig = appGeneralConfig;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.generalConfig = generalConfig;
        }

        public DateTimeOffset ToDefaultTimeZone(DateTimeOffset date)
        {
            var timeZone = TimeZoneConverter.TZConvert.GetTimeZoneInfo(this.GetTimeZoneId());
            // Dropping the offset keeps only the wall-clock time. For example, 10:00+00:00 in a
            // UTC-3 zone is read as 10:00 local and becomes 13:00 UTC.
            var noOffsetDate = DateTime.SpecifyKind(date.DateTime, DateTimeKind.Unspecified);
            return new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(noOffsetDate, timeZone));
        }
        public string FormatDate(DateTimeOffset date, string? format = null, bool displayTimeZoneOffset = false)
        {
            return Melsano.Signer.Site.Business.Util.Formatter.FormatTime(date, this.GetTimeZoneId(), format, displayTimeZoneOffset);
        }

        public string GetTimeZoneId()
        {
            // The handler's zone is read even when the setting below discards it.
            var timeZone = this.identifierHandlerProvider.GetHandler().TimeZoneId;
            if (!this.appGeneralConfig.Value.DisableAutomaticTimeZones)
            {
                return timeZone;
            }
            return this.generalConfig.Value.DefaultTimeZone;
        }
    }
}
