using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Service to check and enable the custom e-notariado trust arbitrator
/// </summary>
public class FendaVanTrustArbitratorGate
{
    private readonly IOptions<AppGeneralConfig> appConfig;
    private readonly Lazy<ITrustArbitrator> trustArbitrator;

    /// <summary>
    /// Create new instance
    /// </summary>
    public FendaVanTrustArbitratorGate(IOptions<AppGeneralConfig> appConfig, KnownRootCAProvider knownRootCAProvider)
    {
        this.appConfig = appConfig;

        // Lazy defers building the arbitrator until first use, which GetTrustArbitrator only
        // allows once the gate is enabled.
        this.trustArbitrator = new(() =>
        {
            // The arbitrator accepts a chain if it ends in the e-notariado root or in the national
            // PKI roots, so adding either alone narrows what is trusted.
            ITrustArbitrator[] arbitrators = { new TrustedRoots([knownRootCAProvider.FendaVanRootCAv1]), TrustArbitrators.PkiBrazil };
            return new LinkedTrustArbitrator(arbitrators);
        });
    }

    /// <summary>
    /// Check if the trust arbitrator is enabled
    /// </summary>
    public bool Enabled => this.appConfig.Value.FendaVanTrustArbitratorActivationKey != null
        && this.appConfig.Value.FendaVanTrustArbitratorActivationKey == Constants.FendaVanTrustArbitratorActivationKey;

    /// <summary>
    /// Check if the provided security context is the e-notariado target context
    /// </summary>
    public bool IsFendaVanContext(Guid id) => id == Constants.FendaVanSecurityContextId;

    /// <summary>
    /// Check for the activation status and throws an <see cref="ApiException"/> if it isn't enabled
    /// </summary>
    public void EnsureEnabled()
    {
        // A disabled gate reports "not found" rather than "forbidden", so callers cannot tell the
        // context exists.
        if (!Enabled)
            throw new ApiException(ErrorCodesV2.SecurityContext_NotFound, $"Security context not found: {Constants.FendaVanSecurityContextId}");
    }

    /// <summary>
    /// Get the e-notariado <see cref="ITrustArbitrator"/>
    /// </summary>
    public ITrustArbitrator GetTrustArbitrator()
    {
        // The enabled check runs on every call because the key is read from options each time,
        // even after the arbitrator is cached.
        EnsureEnabled();
        return this.trustArbitrator.Value;
    }
}
