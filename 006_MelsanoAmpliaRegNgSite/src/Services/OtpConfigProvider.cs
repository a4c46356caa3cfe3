/*
 * Lists the OTP settings for each purpose configured under the "Otp" configuration section. Each
 * child section's key is paired with the named options of the same name read from the options
 * monitor.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using Melsano.AmpliaRegNg.Api.Configuration;

namespace Melsano.AmpliaRegNg.Site.Services;

public class OtpConfigProvider
{
    private readonly IConfigurationSection otpSection;
    private readonly IOptionsMonitor<OtpConfig> monitor;

    public OtpConfigProvider(IConfiguration configuration, IOptionsMonitor<OtpConfig> monitor)
    {
        otpSection = configuration.GetSection("Otp");
        this.monitor = monitor;
    }

    public IEnumerable<(string Key, OtpConfig Value)> GetAll()
    {
        // The children and their settings are read when the result is iterated, not when GetAll is
        // called.
        foreach (var purposeSection in otpSection.GetChildren())
        {
            var purposeName = purposeSection.Key;

            var config = monitor.Get(purposeName);

            yield return (purposeName, config);
        }
    }
}
