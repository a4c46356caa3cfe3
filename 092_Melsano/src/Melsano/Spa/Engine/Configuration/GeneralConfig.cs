using System.Globalization;
using Melsano.Spa.Api;

namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// Settings of the "General" section.
/// </summary>
public class GeneralConfig
{
    public string? SiteUrl { get; set; }
    public string? SiteName { get; set; }
    public string? SupportEmailAddress { get; set; }
    /// <summary>One of the engine's request cultures (en, pt, es); sites read it without a null check.</summary>
    public string? DefaultCulture { get; set; } = "en";
    public string? DefaultTimeZone { get; set; }
    public string? AppDiscriminator { get; set; }

    /// <summary>Database provider name ("SqlServer", "Postgres"); empty lets the connection string decide.</summary>
    public string? DatabaseProvider { get; set; }
    public bool AutoUpdateDatabase { get; set; }
    public bool AutoInitializeBlobStorages { get; set; } = true;
    public bool ProcessBackgroundJobs { get; set; } = true;
    public TimeSpan BackgroundJobQueuePollInterval { get; set; } = TimeSpan.FromSeconds(15);
    public bool EnableSensitiveDataLogging { get; set; }
    /// <summary>Comma-separated request headers added to the log scope of each request.</summary>
    public string? LogRequestHeaders { get; set; }

    public string? EncryptionCertThumb { get; set; }
    public string? EncryptionKey { get; set; }
    public string? EncryptionKeyFile { get; set; }

    /// <summary>Root password login; off unless set.</summary>
    public bool RootAuthenticationEnabled { get; set; }
    public string? RootPasswordHash { get; set; }

    public TimeSpan RequestAgentCacheDuration { get; set; } = TimeSpan.FromMinutes(1);
    public TimeSpan ApplicationKeyCacheDuration { get; set; } = TimeSpan.FromMinutes(1);
    public int CaptchaTicketDurationInSeconds { get; set; } = 300;

    public long MaxFileSize { get; set; } = EngineConstants.MaxFileSize;
    public int MaxFilenameSize { get; set; } = 255;
    public double SegmentedUploadThresholdMB { get; set; } = 10;
    public string? Theme { get; set; }
    public UserDiscoveryPolicies UserDiscoveryPolicy { get; set; } = UserDiscoveryPolicies.SameSubscription;

    public Uri GetSiteUri() => new Uri(SiteUrl ?? throw new InvalidOperationException("The setting General:SiteUrl is not set"));

    public CultureInfo GetDefaultCultureInfo() => string.IsNullOrEmpty(DefaultCulture) ? CultureInfo.CurrentCulture : new CultureInfo(DefaultCulture);

    /// <summary>
    /// The culture named, or the default culture when the name is empty or unknown.
    /// </summary>
    public CultureInfo GetCultureInfo(string? name = null)
    {
        if (string.IsNullOrEmpty(name))
        {
            return GetDefaultCultureInfo();
        }
        try
        {
            return new CultureInfo(name);
        }
        catch (CultureNotFoundException)
        {
            return GetDefaultCultureInfo();
        }
    }

    public TimeZoneInfo GetDefaultTimeZoneInfo() => string.IsNullOrEmpty(DefaultTimeZone) ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(DefaultTimeZone);
}
