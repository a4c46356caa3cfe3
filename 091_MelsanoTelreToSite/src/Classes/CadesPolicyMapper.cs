/*
 * Supplies CAdES policy specs for a certificate. The static mapper returns whatever its getter
 * yields. The wrapper asks an inner mapper for a policy, then changes that same object according
 * to each flag set on it. Each flag is checked on its own, so several can apply to one policy, and
 * unset flags leave the inner policy as it was. Because the changes are made on the returned
 * object, a getter that hands back a shared instance also sees them.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;

namespace Melsano.TelreTo.Site.Classes;

/// <summary>
/// The certificate is ignored, and the getter runs on every request, so callers get whatever
/// instance it returns.
/// </summary>
public class StaticCadesPolicyMapper(Func<CadesPolicySpec> getter)
: ICadesPolicyMapper
{
    public CadesPolicySpec GetPolicy(PKCertificate certificate)
    {
        return getter.Invoke();
    }
}


public class CadesPolicyMapperWrapper(ICadesPolicyMapper policyMapper)
: BasePolicyMapperWrapper, ICadesPolicyMapper
{

    public bool IncludeRevocationValuesInSignatureTimestamp { get; set; }
    public bool? IncludeCrlsInSignedData { get; set; }

    public CadesPolicySpec GetPolicy(PKCertificate certificate)
    {
        CadesPolicySpec? policy = policyMapper.GetPolicy(certificate);
        if (TrustArbitrator != null)
        {
            // Clearing comes before adding, so the configured arbitrator takes the place of the
            // cleared ones rather than being removed along with them.
            policy.ClearTrustArbitrator(explicitTrust: false);
            policy.AddTrustArbitrator(TrustArbitrator);
        }
        if (IncludeRevocationValuesInSignatureTimestamp)
        {
            policy.SignatureTimestampPolicy.AttributeGeneration.IncludeRevocationValues = true;
        }
        if (IgnoreRevocationStatusUnknown)
        {
            // An undetermined revocation status no longer fails the signature; it is recorded as
            // accepted instead.
            policy.SetFailureLevel(ValidationItemTypes.RevocationStatusNotDetermined, ValidationFailureLevels.Accepted);
        }
        if (IgnoreRequiredAttributesMissing)
        {
            // Both missing-attribute checks are accepted, and the signing-certificate attribute
            // also stops being required during attribute validation.
            policy.SetFailureLevel(ValidationItemTypes.SignaturePolicyIdentifier, ValidationFailureLevels.Accepted);
            policy.SetFailureLevel(ValidationItemTypes.SigningCertificateAttribute, ValidationFailureLevels.Accepted);
            policy.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.Ignore;
        }
        if (IgnoreUnknownAttributesPresent)
        {
            policy.SetFailureLevel(ValidationItemTypes.UnknownCriticalAttributesPresent, ValidationFailureLevels.Accepted);
            policy.SetFailureLevel(ValidationItemTypes.UnknownNonCriticalAttributesPresent, ValidationFailureLevels.Accepted);
        }
        if (IgnoreForbiddenAttributesPresent)
        {
            policy.SetFailureLevel(ValidationItemTypes.ProhibitedCriticalAttributesPresent, ValidationFailureLevels.Accepted);
            policy.SetFailureLevel(ValidationItemTypes.ProhibitedNonCriticalAttributesPresent, ValidationFailureLevels.Accepted);
        }
        if (TrustAllAlgorithms) {
            // Extends the accepted lists with every algorithm in Constants, on top of those the
            // policy already listed.
            policy.DigestAlgorithms.AddRange(Constants.AllDigestAlgorithms);
            policy.SignatureAlgorithms.AddRange(Constants.AllSignatureAlgorithms);
        }
        // Null keeps the inner policy's CRL setting; true or false overrides it.
        if (IncludeCrlsInSignedData.HasValue) {
            policy.AttributeGeneration.IncludeCrlsInSignedData = IncludeCrlsInSignedData.Value;
        }
        return policy;
    }

}
