using Melsano.Pki;
using Melsano.Pki.Stores;

namespace Melsano.Signer.Site.Services.PolicyMappers;

/// <summary>
/// Implements a trust arbitrator that trusts all certificates.
/// Although unsafe, it's especially useful for the report of certificate chain validations.
/// </summary>
public class TrustAllArbitrator : ITrustArbitrator
{

    /// <summary>
    /// Returns a memory certificate store.
    /// </summary>
    public ICertificateStore GetCertificateStore()
    {
        return new MemoryCertificateStore();
    }

    /// <summary>
    /// Trusts every root certificate.
    /// </summary>
    public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr)
    {
        // Every root passes for any reference date, and no validation results are produced, so vr
        // is always null here.
        vr = null;
        return true;
    }
}
