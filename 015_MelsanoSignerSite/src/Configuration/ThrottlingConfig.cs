namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Per-address request limits of the public endpoints (written from ThrottlingService).
/// </summary>
public class ThrottlingConfig
{
    public bool EnableSensitiveDataLogging { get; set; }
    public ThrottlingParameters DocumentKeyThrottling { get; set; } = new();
}

/// <summary>
/// At most Limit requests per fixed window of IntervalInSeconds.
/// </summary>
public class ThrottlingParameters
{
    public bool Enabled { get; set; }
    public int Limit { get; set; }
    public int IntervalInSeconds { get; set; }
}
