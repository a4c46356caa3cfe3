/*
 * Abstract holder for signature validation settings: an override and an additional trust
 * arbitrator, plus flags that relax revocation, attribute and algorithm checks. It has no logic of
 * its own.
 */
using Melsano.Pki;

namespace Melsano.TelreTo.Site.Classes;

public abstract class BasePolicyWrapper
{
    public ITrustArbitrator OverrideTrustArbitrator { get; set; }
    public ITrustArbitrator AdditionalTrustArbitrator { get; set; }
    public bool IgnoreRevocationStatusUnknown { get; set; }
    public bool IgnoreRequiredAttributesMissing { get; set; }
    public bool IgnoreUnknownAttributesPresent { get; set; }
    public bool IgnoreForbiddenAttributesPresent { get; set; }
    public bool TrustAllAlgorithms { get; set; }
}
