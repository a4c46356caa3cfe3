/// <summary>
/// Options for an HTTP client, through IHttpClientOptions, holding the endpoint, credentials, token
/// timing, server-certificate settings and health-check values. Each TimeSpan also has a
/// seconds-valued property so it can be configured as a plain number.
/// </summary>
public class NorletraPSBioConfig : IHttpClientOptions
{
    public string Endpoint { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public TimeSpan TokenRenewAdvance { get; set; } = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Mirrors TokenRenewAdvance in seconds: the default reads as 300, and setting 90 makes it 1.5
    /// minutes.
    /// </summary>
    public double TokenRenewAdvanceSeconds
    {
        get => TokenRenewAdvance.TotalSeconds;
        set => TokenRenewAdvance = TimeSpan.FromSeconds(value);
    }
    public TimeSpan TokenExpiration { get; set; } = TimeSpan.FromMinutes(15);
    /// <summary>
    /// Same mirroring for TokenExpiration, whose default reads as 900.
    /// </summary>
    public double TokenExpirationSeconds
    {
        get => TokenExpiration.TotalSeconds;
        set => TokenExpiration = TimeSpan.FromSeconds(value);
    }
    public string ServerCertificateThumbprint { get; set; }
    public bool DangerousAcceptAnyServerCertificate { get; set; }

    // Outras configurações da NorletraPSBio
    public int FingerMaxQualityScore { get; set; } = 3;
    public bool HealthCheckEnabled { get; set; } = true;
    public string HealthCheckPath { get; set; } = "api/profile-info";
}
