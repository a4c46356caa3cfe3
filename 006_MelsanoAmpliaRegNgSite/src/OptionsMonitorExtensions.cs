/*
 * Reads named OtpConfig options, using the OtpPurposes member name as the option name, so each
 * purpose resolves its own settings.
 */
using System.Linq;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site;

public static class OptionsMonitorExtensions
{
    public static OtpConfig Get(this IOptionsMonitor<OtpConfig> otpConfigAccessor, OtpPurposes purpose)
        => otpConfigAccessor.Get(purpose.ToString());

    /// <summary>
    /// A purpose counts as configured when its DeliveryMethodsList has at least one entry.
    /// </summary>
    public static bool Configured(this IOptionsMonitor<OtpConfig> otpConfigAccessor, OtpPurposes purpose)
        => otpConfigAccessor.Get(purpose.ToString()).DeliveryMethodsList.Any();
}
