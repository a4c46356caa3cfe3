/*
 * Supplies PAdES policy specs by the same pattern as the CAdES mapper: a static mapper backed by a
 * getter, and a wrapper that changes the inner mapper's policy in place. The PAdES wrapper adds
 * two options of its own: building a CMS signature timestamp policy and setting LTV. Several of
 * its overrides act on SignerSpecs rather than on the policy itself. Trust, failure-level and
 * algorithm changes follow the same flags as the other wrappers.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;

namespace Melsano.TelreTo.Site.Classes;

/// <summary>
/// Ignores the certificate and returns whatever the getter yields on each call.
/// </summary>
public class StaticPadesPolicyMapper(Func<PadesPolicySpec> getter)
: IPadesPolicyMapper
{
    public PadesPolicySpec GetPolicy(PKCertificate certificate)
    {
        return getter.Invoke();
    }
}

public class PadesPolicyMapperWrapper(IPadesPolicyMapper policyMapper)
: BasePolicyMapperWrapper, IPadesPolicyMapper
{
    /// <summary>
    /// Unlike the CAdES wrapper's captured parameter, this mapper can be replaced after
    /// construction; GetPolicy reads it on every call.
    /// </summary>
    public IPadesPolicyMapper PolicyMapper { get; set; } = policyMapper;

    public bool FillSignatureTimestampPolicy { get; set; }
    public bool? EnableLtv { get; set; }

    public PadesPolicySpec GetPolicy(PKCertificate certificate)
    {
        PadesPolicySpec? policy = PolicyMapper.GetPolicy(certificate);
        if (this.TrustArbitrator != null)
        {
            policy.ClearTrustArbitrators(explicitTrust: false);
            policy.AddTrustArbitrator(TrustArbitrator);
        }
        if (this.FillSignatureTimestampPolicy)
        {
            // Builds a CAdES-BES spec derived from this PAdES policy and uses it for the CMS
            // signature timestamp.
            policy.SignerSpecs.CmsSignatureTimestampPolicy = CadesPolicySpec.GetCadesBes(policy);
        }
        if (this.IgnoreRevocationStatusUnknown)
        {
            policy.SetFailureLevel(ValidationItemTypes.RevocationStatusNotDetermined, ValidationFailureLevels.Accepted);
        }
        if (this.IgnoreRequiredAttributesMissing)
        {
            policy.SetFailureLevel(ValidationItemTypes.SignaturePolicyIdentifier, ValidationFailureLevels.Accepted);
            policy.SetFailureLevel(ValidationItemTypes.SigningCertificateAttribute, ValidationFailureLevels.Accepted);
            policy.SignerSpecs.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.Ignore;
        }
        if (this.IgnoreUnknownAttributesPresent)
        {
            policy.SetFailureLevel(ValidationItemTypes.UnknownCriticalAttributesPresent, ValidationFailureLevels.Accepted);
            policy.SetFailureLevel(ValidationItemTypes.UnknownNonCriticalAttributesPresent, ValidationFailureLevels.Accepted);
        }
        if (this.IgnoreForbiddenAttributesPresent)
        {
            // In addition to accepting prohibited attributes, this stops validating the CMS
            // signing-time attribute, a step the CAdES and XML wrappers don't take.
            policy.SignerSpecs.AttributeValidation.CmsSigningTime = ValidationRequirementLevels.Ignore;
            policy.SetFailureLevel(ValidationItemTypes.ProhibitedCriticalAttributesPresent, ValidationFailureLevels.Accepted);
            policy.SetFailureLevel(ValidationItemTypes.ProhibitedNonCriticalAttributesPresent, ValidationFailureLevels.Accepted);
        }
        if (this.TrustAllAlgorithms) {
            policy.DigestAlgorithms.AddRange(Constants.AllDigestAlgorithms);
            policy.SignatureAlgorithms.AddRange(Constants.AllSignatureAlgorithms);
        }
        // Null keeps the inner policy's LTV setting; true or false overrides it.
        if (EnableLtv.HasValue)
        {
            policy.SignerSpecs.AttributeGeneration.EnableLtv = EnableLtv.Value;
        }
        return policy;
    }
}
