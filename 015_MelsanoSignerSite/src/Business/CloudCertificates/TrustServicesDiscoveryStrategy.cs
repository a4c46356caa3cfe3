using System.Threading.Tasks;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Signer.Api;
using Melsano.Signer.Api.TrustServiceProviders;
using Melsano.Signer.Site.Services;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Business.CloudCertificates;

/// <summary>
/// Discovery through the trust services the instance talks to directly (the ICP-Brasil cloud
/// providers): they are searched by the signer's CPF, or CNPJ for a company, and an authorization
/// is started on each one found.
/// </summary>
public class TrustServicesDiscoveryStrategy {
    private readonly ITrustServicesManager trustServicesManager;
    private readonly ILogger<TrustServicesDiscoveryStrategy> logger;

    public TrustServicesDiscoveryStrategy(ITrustServicesManager trustServicesManager, ILogger<TrustServicesDiscoveryStrategy> logger) {
        this.trustServicesManager = trustServicesManager;
        this.logger = logger;
    }

    /// <summary>
    /// The providers are found only by a CPF or CNPJ, so an identifier is needed and, for a person,
    /// it must be a CPF.
    /// </summary>
    public bool CanDiscover(DiscoverCloudCertificatesCommand command)
        => !string.IsNullOrEmpty(command.Identifier)
            && (command.IdentifierIsCompany || command.IdentifierType == null || command.IdentifierType == IdentifierTypes.Cpf);

    public async Task<List<TrustServiceAuthParametersModel>> DiscoverAsync(DiscoverCloudCertificatesCommand command) {
        // As with Cloudhub, the session id comes back both in the redirect and in the custom state.
        var redirectUrl = QueryHelpers.AddQueryString(command.RedirectUrl, "sid", command.SessionId);

        var providers = command.IdentifierIsCompany
            ? await trustServicesManager.DiscoverByCnpjAndStartAuthAsync(command.Identifier, redirectUrl, command.SessionType, command.SessionId, lifetime: command.SessionLifetime)
            : await trustServicesManager.DiscoverByCpfAndStartAuthAsync(command.Identifier, redirectUrl, command.SessionType, command.SessionId, lifetime: command.SessionLifetime);

        logger.LogInformation("Trust services offered {ProviderCount} provider(s) for session {SessionId}", providers.Count, command.SessionId);

        return providers.ConvertAll(p => TrustServiceAuthParametersConverter.FromBrazilTrustServices(p));
    }
}
