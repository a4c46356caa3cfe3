/*
 * Input and output shapes for cloud certificate discovery. The command carries the session, an
 * optional signer identifier, the redirect, the session type and an optional lifetime. The result
 * pairs the source that answered with the providers it offered.
 */
using Melsano.Pki.BrazilTrustServices;
using Melsano.Signer.Api;
using Melsano.Signer.Api.TrustServiceProviders;

namespace Melsano.Signer.Site.Business.CloudCertificates;

public class DiscoverCloudCertificatesCommand {
    public string SessionId { get; set; }
    public string Identifier { get; set; }
    public bool IdentifierIsCompany { get; set; }
    public IdentifierTypes? IdentifierType { get; set; }
    public string RedirectUrl { get; set; }
    public TrustServiceSessionTypes SessionType { get; set; }
    public TimeSpan? SessionLifetime { get; set; }
}

public class CloudCertificateDiscoveryResult {
    public CloudCertificateSources Source { get; set; }
    public List<TrustServiceAuthParametersModel> Services { get; set; }
}
