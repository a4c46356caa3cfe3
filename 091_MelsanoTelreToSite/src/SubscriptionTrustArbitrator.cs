/*
 * Wraps another trust arbitrator. Root trust decisions go straight to the wrapped arbitrator,
 * while the exposed certificate store links the wrapped arbitrator's store with an extra store of
 * subordinate CAs.
 */
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site;

public class SubscriptionTrustArbitrator : ITrustArbitrator {

  public readonly ITrustArbitrator  UnderlyingArbitrator;

  public readonly SecurityContext   Context;

  private readonly Lazy<ICertificateStore> certificateStore;

  public SubscriptionTrustArbitrator(ITrustArbitrator underlyingArbitrator, ICertificateStore subCAsStore, SecurityContext context = null) {
    UnderlyingArbitrator = underlyingArbitrator;
    Context              = context;
    // The linked store is created on the first GetCertificateStore call and the same instance is
    // returned afterwards; Lazy's default mode makes that creation thread-safe.
    certificateStore     = new Lazy<ICertificateStore>(() => new LinkedCertificateStore(underlyingArbitrator.GetCertificateStore(), subCAsStore));
  }

  public bool IsRootTrusted(PKCertificate root, DateTimeOffset? dateReference, out ValidationResults vr) {
    return UnderlyingArbitrator.IsRootTrusted(root, dateReference, out vr);
  }

  public ICertificateStore GetCertificateStore() => certificateStore.Value;

}
