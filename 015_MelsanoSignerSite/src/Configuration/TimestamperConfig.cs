using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Configuration for the online time-stamping service.
/// </summary>
public class TimestamperConfig
{
    public TimestamperTypes Type { get; set; }

    public bool Enabled { get; set; }

    /// <summary>
    /// The URL of the time-stamping service.
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// The bearer token used to access the URL of the time-stamping service.
    /// </summary>
    public string BearerToken { get; set; }

    /// <summary>
    /// The username used to access the URL of the time-stamping service.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// The password used to access the URL of the time-stamping service.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Defaults to 3 retries. Only the count of retries is set here; a zero value leaves the first
    /// attempt as the only one.
    /// </summary>
    public int MaxAutoRetryCount { get; set; } = 3;

    /// <summary>
    /// Wait between retries, in milliseconds; 1500 is one and a half seconds.
    /// </summary>
    public int RetryDelayInMilliseconds { get; set; } = 1500;

    /// <summary>
    /// Initialized so a configuration without an Organization section still yields the
    /// per-organization defaults.
    /// </summary>
    public TimestamperOrganizationConfig Organization { get; set; } = new();
}
