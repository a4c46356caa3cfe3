using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.RemoteSignature;

/// <summary>
/// Only the trust arbitrator is required by the constructor. Every other setting falls back to its
/// default: null policies, no signature limit, and both flags false.
/// </summary>
public class SignatureValidationOptions {
    /// <summary>
    /// The object which is used attest trust for the signature.
    /// </summary>
    public SubscriptionTrustArbitrator TrustArbitrator { get; set; }
    /// <summary>
    /// Maximum number of nested CMS signatures to verify.
    /// </summary>
    public int? MaxSignaturesToValidate { get; set; }
    /// <summary>
    /// The default signature policy to apply to this signature.
    /// </summary>
    public SignaturePolicy DefaultSignaturePolicy { get; set; }
    /// <summary>
    /// Acceptable explicit signature policies for this signature.
    /// </summary>
    public IEnumerable<SignaturePolicy> AcceptableExplicitPolicies { get; set; }
    /// <summary>
    /// True to ignore certificate revocation status unknown, false otherwise.
    /// </summary>
    public bool IgnoreRevocationStatusUnknown { get; set; }
    /// <summary>
    /// True to trust uncertified signing time, false otherwise.
    /// </summary>
    public bool TrustUncertifiedSigningTime { get; set; }
    /// <summary>
    /// The trust arbitrator is stored as given, so a null value is kept without any check.
    /// </summary>
    public SignatureValidationOptions(SubscriptionTrustArbitrator trustArbitrator) {
        TrustArbitrator = trustArbitrator;
    }
}
