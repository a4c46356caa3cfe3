using AspNetCoreRateLimit;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Classes;

/// <summary>
/// The rate limiting configuration of the "IpRateLimiting" and "ClientRateLimiting" sections; sites derive from it to
/// change the resolvers.
/// </summary>
public class EngineRateLimitConfiguration : RateLimitConfiguration
{
    public EngineRateLimitConfiguration(IOptions<IpRateLimitOptions> ipOptions, IOptions<ClientRateLimitOptions> clientOptions)
        : base(ipOptions, clientOptions)
    {
    }
}
