/*
 * Extends the engine's rate-limit setup and drops every header-based client IP resolver that the
 * base class registers.
 */
using AspNetCoreRateLimit;
using Melsano.Spa.Engine.Classes;
using Microsoft.Extensions.Options;
using System.Linq;

namespace Melsano.Signer.Site.Classes;

public class SignerRateLimitConfiguration(IOptions<IpRateLimitOptions> ipOptions, IOptions<ClientRateLimitOptions> clientOptions) :
    EngineRateLimitConfiguration(ipOptions, clientOptions)
{
    public override void RegisterResolvers()
    {
        // The base registration must run first so that there are header resolvers to remove.
        base.RegisterResolvers();
        // Remove IpHeaderResolveContributor instances from the list
        foreach (var ipResolver in IpResolvers.OfType<IpHeaderResolveContributor>().ToList())
        {
            // The list is copied with ToList, so removing items does not change the sequence being
            // looped over.
            IpResolvers.Remove(ipResolver);
        }
    }
}
