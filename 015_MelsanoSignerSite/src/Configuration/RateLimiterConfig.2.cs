/*
 * Holds rate limiter settings; the default is one permit per five-second window.
 */
namespace Melsano.Signer.Site.Configuration;

public class RateLimiterConfig
{
    public int WindowDurationInSeconds { get; set; } = 5;
    public int PermitLimit { get; set; } = 1;
}
