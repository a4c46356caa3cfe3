/*
 * Defines the one-time password settings and binds named instances of them from configuration.
 * OtpConfigurator takes a root section and, for each options name, binds the child section with
 * that name. Durations have second and minute views, and delivery methods are parsed from a
 * string.
 */
using Microsoft.Extensions.Options;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site.Configuration;

public class OtpConfig
{
    public int Length { get; set; } = 6;

    public TimeSpan ResendTimeout { get; set; } = TimeSpan.FromSeconds(60);

    public double ResendTimeoutSeconds
    {
        get => ResendTimeout.TotalSeconds;
        set => ResendTimeout = TimeSpan.FromSeconds(value);
    }

    public TimeSpan Validity { get; set; } = TimeSpan.FromMinutes(15);

    public double ValidityMinutes
    {
        get => Validity.TotalMinutes;
        set => Validity = TimeSpan.FromMinutes(value);
    }

    public string DeliveryMethods { get; set; }

    public List<OtpDeliveryMethods> DeliveryMethodsList
        => Util.ParseEnumListOrNone<OtpDeliveryMethods>(DeliveryMethods);
}

/// <summary>
/// Binds each named OtpConfig from rootSection's child section of the same name.
/// </summary>
public class OtpConfigurator : IConfigureNamedOptions<OtpConfig>
{
    private readonly IConfigurationSection rootSection;

    public OtpConfigurator(IConfigurationSection section)
    {
        rootSection = section;
    }

    /// <summary>
    /// Options.DefaultName is the empty string, so this overload reaches the early return and binds
    /// nothing.
    /// </summary>
    public void Configure(OtpConfig config)
    {
        Configure(Options.DefaultName, config);
    }

    public void Configure(string name, OtpConfig config)
    {
        if(string.IsNullOrEmpty(name))
        {
            // An empty or null name leaves the config at its defaults.
            return;
        }

        // A name X binds the values under rootSection's X child onto the existing object.
        rootSection.GetSection(name).Bind(config);
    }
}
