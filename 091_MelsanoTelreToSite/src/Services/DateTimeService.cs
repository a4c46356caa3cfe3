/*
 * Turns a subscription's date-time settings into concrete format, time zone and culture options,
 * and formats timestamps with them. Any setting left unset falls back to defaults built lazily
 * from app and general configuration. GetDateTimeFormatOptionsForRequestAsync applies this to the
 * current request's subscription.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using TimeZoneConverter;

namespace Melsano.TelreTo.Site.Services
{
	public class DateTimeService
	{
		private RequestContext requestContext;
		private IOptions<GeneralConfig> generalConfig;

		public DateTimeService(RequestContext requestContext, IOptions<AppGeneralConfig> appConfig, IOptions<GeneralConfig> generalConfig)
		{
			this.requestContext = requestContext;
			this.generalConfig = generalConfig;
			// The defaults are built on first use, not in the constructor, and are then reused for
			// the rest of this instance's life.
			defaultDateTimeSettings = new(() => new DateTimeSettings
			{
				Format = appConfig.Value.GetDefaultDateTimeFormat(),
				TimeZoneId = this.generalConfig.Value.GetDefaultTimeZoneInfo().Id,
				CultureId = this.generalConfig.Value.DefaultCulture,
				UseRequestCulture = !appConfig.Value.IgnoreAcceptLanguageHeader,
			});
		}

		private readonly Lazy<DateTimeSettings> defaultDateTimeSettings;

		public DateTimeSettings GetDefaultDateTimeSettings()
		{
			return defaultDateTimeSettings.Value;
		}

		public async Task<DateTimeFormatOptions> GetDateTimeFormatOptionsForRequestAsync()
		{
			// This must pass before the subscription is fetched; it requires a normal subscription
			// on the request.
			requestContext.EnsureNormalSubscriptionSpecified();

			var subscription = await requestContext.GetSubscriptionAsync();

			return GetDateTimeFormatOptions(subscription.DateTimeSettings);
		}

		public DateTimeFormatOptions GetDateTimeFormatOptions(DateTimeSettings settings)
		{
			var options = new DateTimeFormatOptions
			{
				Format = (settings.Format ?? defaultDateTimeSettings.Value.Format!.Value).ToNetFormat(),
				TimeZone = !string.IsNullOrEmpty(settings.TimeZoneId)
					? TZConvert.GetTimeZoneInfo(settings.TimeZoneId)
					: generalConfig.Value.GetDefaultTimeZoneInfo(),
				Culture = (settings.UseRequestCulture ?? defaultDateTimeSettings.Value.UseRequestCulture ?? false)
					? null // null here means whatever the request culture is
					: !string.IsNullOrEmpty(settings.CultureId)
						? new(settings.CultureId)
						: generalConfig.Value.GetDefaultCultureInfo()
			};

			return options;
		}

		public string Format(DateTimeOffset dateTime, DateTimeFormatOptions dateTimeFormatOptions)
		{
			// With no time zone, the timestamp keeps its own offset. With a null culture, ToString
			// uses the current thread culture.
			return (dateTimeFormatOptions.TimeZone is null
					? dateTime
					: TimeZoneInfo.ConvertTime(dateTime, dateTimeFormatOptions.TimeZone)
				).ToString(dateTimeFormatOptions.Format, dateTimeFormatOptions.Culture);
		}
	}

	public class DateTimeFormatOptions
	{
		public string? Format { get; set; }
		public System.Globalization.CultureInfo? Culture { get; set; }
		public TimeZoneInfo? TimeZone { get; set; }
	}
}
