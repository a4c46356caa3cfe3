using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api;

/// <summary>
/// What certificate to filter by.
/// </summary>
public enum CertificateFilter
{
    /// <summary>
    /// Filtering certificates by expired date.
    /// </summary>
    Expired,

    /// <summary>
    /// Filtering certificates that expire in one day.
    /// </summary>
    ExpiringInOneDay,

    /// <summary>
    /// Filtering certificates that expire in seven days.
    /// </summary>
    ExpiringInSevenDays
}
