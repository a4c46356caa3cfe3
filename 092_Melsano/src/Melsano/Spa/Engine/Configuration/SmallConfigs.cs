using Melsano.Spa.Api;

namespace Melsano.Spa.Engine.Configuration;

/// <summary>"Bindings" section.</summary>
public class BindingsConfig
{
    public string? CdnUrl { get; set; }
    public HttpsModes HttpsMode { get; set; } = HttpsModes.Optional;
    public int? SslPort { get; set; }
    /// <summary>
    /// Set in code by a site whose front end can be served from a CDN: the CDN URL is used only then.
    /// </summary>
    public bool CdnSupported { get; set; }
    public bool HasCdn() => CdnSupported && !string.IsNullOrEmpty(CdnUrl);
    public Uri? GetCdnUri(UriKind kind = UriKind.RelativeOrAbsolute) => HasCdn() ? new Uri(CdnUrl!, kind) : null;
}

/// <summary>"ParentIntegration" section.</summary>
public class ParentConfig
{
    public bool Enabled { get; set; }
    public string? ParentName { get; set; }
    public string? PublicUrl { get; set; }
    public string? ApiUrl { get; set; }
    public string? GrantIdAppId { get; set; }
    public Uri? GetPublicUrl() => string.IsNullOrEmpty(PublicUrl) ? null : new Uri(PublicUrl);
}

/// <summary>"Captcha" section.</summary>
public class CaptchaOptions
{
    public bool Enabled { get; set; }
    public bool Required { get; set; }
    public CaptchaProviders? Provider { get; set; }
    public string? SiteKey { get; set; }
    public string? SecretKey { get; set; }
    public string? Endpoint { get; set; }
}

/// <summary>"Faro" section (front-end telemetry).</summary>
public class FaroConfig
{
    public bool Enabled { get; set; }
    public string? Url { get; set; }
    public string? ApiKey { get; set; }
    public FaroAppConfig? App { get; set; }
    public decimal? SamplingRate { get; set; }
    public List<string>? IgnoreUrls { get; set; }
    public List<string>? PropagateTraceHeadersCorsUrls { get; set; }
}

public class FaroAppConfig
{
    public string? Name { get; set; }
    public string? Version { get; set; }
    public string? Environment { get; set; }
}

/// <summary>"PkiSuite" section.</summary>
public class PkiSuiteConfig
{
    /// <summary>Base64 PKI SDK licence, loaded at start.</summary>
    public string? SdkLicense { get; set; }
    /// <summary>Web PKI licence sent to the browser.</summary>
    public string? WebLicense { get; set; }
    public string? WebBrand { get; set; }
    public bool LappEnabled { get; set; }
}

/// <summary>"GoogleAnalytics" section.</summary>
public class GoogleAnalyticsConfig
{
    public string? TrackingId { get; set; }
}

/// <summary>"Upload" section.</summary>
public class UploadConfig
{
    public bool EnableFileContentJudgement { get; set; }
    public bool RefuseUnrecognizedFileTypes { get; set; }
    /// <summary>Comma-separated media types allowed beside those the server knows an extension for.</summary>
    public string? AdditionalAllowedMimeTypes { get; set; }
    /// <summary>Comma-separated ext=type pairs that fit beside the server's own; an extension may repeat.</summary>
    public string? AdditionalExtensionMimeTypeMappings { get; set; }
}

/// <summary>"Telemetry" section.</summary>
public class TelemetryConfig
{
    public bool FilterBlobStorageDependencyNoise { get; set; } = true;
    /// <summary>Comma-separated extra trace sources.</summary>
    public string? TraceSources { get; set; }
    public OtlpConfig? Otlp { get; set; }
}

/// <summary>"Telemetry:Otlp" section.</summary>
public class OtlpConfig
{
    public bool? Enabled { get; set; }
}

/// <summary>Request logging options: the request headers added to the log scope.</summary>
public class LoggingOptions
{
    public List<string> RequestHeaders { get; set; } = new();
}

/// <summary>"Labels" section.</summary>
public class LabelsConfig
{
    public string? Subscription { get; set; }
    public string? TheSubscription { get; set; }
    public string? Subscriptions { get; set; }
    public string? AllSubscriptions { get; set; }
    public GrammaticalGender SubscriptionGender { get; set; }
}

/// <summary>"HealthCheck" section.</summary>
public class HealthCheckConfig
{
    public int MaxSkippedHeartbeats { get; set; } = 3;
    public TimeSpan IntervalOnSuccess { get; set; } = TimeSpan.FromSeconds(30);
}

/// <summary>Themes a site offers.</summary>
public class ThemesConfig
{
    public List<Theme> Themes { get; set; } = new();

    /// <summary>The theme used when none is chosen (its code is empty).</summary>
    public Theme? Default { get; set; }
}
