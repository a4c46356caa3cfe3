/*
 * Converts and formats dates in a time zone resolved by GetTimeZoneId, which takes the current
 * identifier handler's zone unless configuration disables automatic zones, in which case it uses
 * the configured default. FormatDate can also skip that resolution and use the default directly.
 */
using System;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using TimeZoneConverter;
using Formatter = Melsano.Signer.Site.Business.Util.Formatter;

namespace Melsano.Signer.Site.Services
{
    public class SignerDateFormatter
    {
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;

        public SignerDateFormatter(IOptions<AppGeneralConfig> appGeneralConfig, 
            IdentifierHandlerProvider identifierHandlerProvider, 
            IOptions<GeneralConfig> generalConfig)
        {
            this.appGeneralConfig = appGeneralConfig;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.generalConfig = generalConfig;
        }

        public DateTimeOffset ToDefaultTimeZone(DateTimeOffset date)
        {
            var timeZoneId = GetTimeZoneId();
            var timeZone = TZConvert.GetTimeZoneInfo(timeZoneId);
            // The offset of date is discarded: its wall-clock time is read as a time in the
            // resolved zone and converted to UTC, so the result carries offset zero. For example,
            // 10:00 +02:00 with a zone at UTC+1 becomes 09:00 +00:00.
            var dateNoKind = DateTime.SpecifyKind(date.DateTime, DateTimeKind.Unspecified);
            // Throws ArgumentException for a wall-clock time that does not exist in the zone, such
            // as one inside a daylight-saving gap.
            var defaultDate = TimeZoneInfo.ConvertTimeToUtc(dateNoKind, timeZone);
            return new DateTimeOffset(defaultDate);
        }

        /// <summary>
        /// Without the specific time zone, the date is formatted in the configured default zone.
        /// </summary>
        public string FormatDate(DateTimeOffset date, string format = null, bool displayTimeZoneOffset = false, bool useSpecificTimeZone = true)
        {
            var timeZoneId = useSpecificTimeZone ? GetTimeZoneId() : generalConfig.Value.DefaultTimeZone;
            return Formatter.FormatTime(date, timeZoneId, format, displayTimeZoneOffset);
        }
        
        public string GetTimeZoneId()
        {
            // The handler's zone is read even when configuration then discards it.
            var timeZoneId = identifierHandlerProvider.GetHandler().TimeZoneId;
            return appGeneralConfig.Value.DisableAutomaticTimeZones ? generalConfig.Value.DefaultTimeZone : timeZoneId;
        }
    }
}
