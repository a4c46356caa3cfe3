using Melsano.Pki;
using System.Collections.Specialized;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Default <see cref="IAttributeCertificateIntegrationService"/> implementation: searches by the ICP-Brasil CPF
/// and considers every attribute certificate found suitable.
/// </summary>
public class DefaultAttributeCertificateIntegrationService : IAttributeCertificateIntegrationService {

    /// <summary>
    /// Searching by CPF means the subject certificate is expected to carry ICP-Brasil data.
    /// </summary>
    public string GetQueryParameter(PKCertificate certificate) {
        return certificate.PkiBrazil.CPF;
    }

    /// <summary>
    /// An empty collection makes every lookup for the same certificate share one cache entry,
    /// whatever metadata is passed in.
    /// </summary>
    public NameValueCollection GetSuitabilityRelevantMetadata(NameValueCollection metadata) {
        return new NameValueCollection();
    }

    /// <summary>
    /// Every candidate is accepted, so the newest attribute certificate found wins.
    /// </summary>
    public bool IsSuitable(Melsano.Amplia.Client.Certificate certificate, NameValueCollection metadata) {
        return true;
    }
}
