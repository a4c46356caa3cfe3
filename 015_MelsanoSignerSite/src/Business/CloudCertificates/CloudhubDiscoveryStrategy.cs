using System.Linq;
using System.Threading.Tasks;
using Melsano.Cloudhub.ClientCore;
using Melsano.Signer.Api.TrustServiceProviders;
using Melsano.Signer.Site.Services;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Business.CloudCertificates;

public class CloudhubDiscoveryStrategy {
    private readonly ICloudhubService cloudhubService;
    private readonly ILogger<CloudhubDiscoveryStrategy> logger;

    public CloudhubDiscoveryStrategy(ICloudhubService cloudhubService, ILogger<CloudhubDiscoveryStrategy> logger) {
        this.cloudhubService = cloudhubService;
        this.logger = logger;
    }

    /// <summary>
    /// One Cloudhub session with no identifier; up to two with one.
    /// </summary>
    public async Task<List<TrustServiceAuthParametersModel>> DiscoverAsync(DiscoverCloudCertificatesCommand command) {
        // When an identifier was received, a first session asks for the providers that serve that identifier
        // (discover = true). If any are returned they are used. Otherwise a second session is created without
        // discover, returning the full provider list.
        if (!string.IsNullOrEmpty(command.Identifier)) {
            var providersForIdentifier = await createSessionAsync(command, discover: true);
            if (providersForIdentifier.Count > 0) {
                return providersForIdentifier;
            }
        }

        return await createSessionAsync(command, discover: false);
    }

    private async Task<List<TrustServiceAuthParametersModel>> createSessionAsync(DiscoverCloudCertificatesCommand command, bool discover) {
        // AddQueryString escapes the session id and appends it, so "/cb" becomes "/cb?sid=abc",
        // and a URL that already has a query gets "&sid=abc".
        var request = new Melsano.Cloudhub.Api.SessionCreateRequest {
            Identifier = command.Identifier,
            IdentifierType = CloudhubExtensions.ToCloudhubIdentifierType(command.IdentifierIsCompany),
            Discover = discover,
            RedirectUri = QueryHelpers.AddQueryString(command.RedirectUrl, "sid", command.SessionId),
            Type = command.SessionType.ToCloudhub(),

            // The SessionId is also sent as the custom state (in addition to RedirectUri, which also carries it).
            CustomState = command.SessionId,
        };

        if (command.SessionLifetime.HasValue) {
            // The cast truncates fractional seconds, so 90.9 s becomes 90. Without a lifetime, the
            // request's LifetimeInSeconds is left unset.
            request.LifetimeInSeconds = (int)command.SessionLifetime.Value.TotalSeconds;
        }

        var session = await cloudhubService.CreateSessionAsync(request);
        // A null Services is treated as no providers, which in DiscoverAsync leads to the
        // unfiltered second session.
        var providers = session.Services ?? new List<Melsano.Cloudhub.Api.TrustServiceAuthParametersModel>();

        // The provider names offered and the identifier types used to filter them are logged here.
        logger.LogInformation(
            @"Cloudhub session for a {IdentifierType} identifier (resolved as {SignerIdentifierType}, session {SessionId}, type {SessionType}, discover {Discover}) offered {ProviderCount} provider(s): {Providers}",
            request.IdentifierType,
            command.IdentifierType,
            command.SessionId,
            request.Type,
            discover,
            providers.Count,
            string.Join(", ", providers.ConvertAll(s => s.ServiceInfo?.ServiceName)));

        // Provider order from Cloudhub is kept.
        return providers.ConvertAll(s => TrustServiceAuthParametersConverter.FromCloudhub(s));
    }
}
