/*
 * Holds the settings shared by the CAdES, PAdES and XML policy wrappers: an optional trust
 * arbitrator and flags that relax validation or widen accepted algorithms.
 */
using Melsano.Pki;
using Melsano.Pki.Xml;

namespace Melsano.TelreTo.Site.Classes;

public abstract class BasePolicyMapperWrapper {
    public SubscriptionTrustArbitrator? TrustArbitrator { get; set; }
    public bool IgnoreRevocationStatusUnknown { get; set; }
    public bool IgnoreRequiredAttributesMissing { get; set; }
    public bool IgnoreUnknownAttributesPresent { get; set; }
    public bool IgnoreForbiddenAttributesPresent { get; set; }
    public bool TrustAllAlgorithms { get; set; }
}
