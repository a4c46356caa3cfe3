/*
 * Supplies XML signature policy specs. A static mapper returns its getter's result. A
 * certificate-based wrapper changes the inner policy in place with the shared flags, plus two
 * options of its own: a fixed generation profile for IsCodSpec, and reordering to put a preferred
 * digest first. A separate signature-based wrapper only swaps in a trust arbitrator. Steps run in
 * a fixed order, so a NotSupportedException from the digest step leaves the earlier changes
 * already applied.
 */
using Melsano.Pki;
using Melsano.Pki.Xml;

namespace Melsano.TelreTo.Site.Classes;

/// <summary>
/// Ignores the certificate and returns whatever the getter yields on each call.
/// </summary>
public class StaticXmlPolicyMapper(Func<XmlPolicySpec> getter)
: IXmlPolicyMapper
{
    public XmlPolicySpec GetPolicy(PKCertificate certificate)
    {
        return getter.Invoke();
    }
}

public class XmlPolicyMapperWrapper(IXmlPolicyMapper policyMapper)
: BasePolicyMapperWrapper, IXmlPolicyMapper
{
    public IXmlPolicyMapper PolicyMapper { get; set; } = policyMapper;
    public bool? IsCodSpec { get; set; }
    public DigestAlgorithm? PreferredDigestAlgorithm { get; set; }

    public XmlPolicySpec GetPolicy(PKCertificate certificate)
    {
        XmlPolicySpec? policy = PolicyMapper.GetPolicy(certificate);
        if (TrustArbitrator != null)
        {
            policy.ClearTrustArbitrators(explicitTrust: false);
            policy.AddTrustArbitrator(TrustArbitrator);
        }
        if (IgnoreRevocationStatusUnknown)
        {
            policy.SetFailureLevel(ValidationItemTypes.RevocationStatusNotDetermined, ValidationFailureLevels.Accepted);
        }
        if (IgnoreRequiredAttributesMissing)
        {
            policy.SetFailureLevel(ValidationItemTypes.SignaturePolicyIdentifier, ValidationFailureLevels.Accepted);
            // For XML, the certificate reference is a property rather than an attribute, so that
            // item type and validation field are used instead of the CAdES ones.
            policy.SetFailureLevel(ValidationItemTypes.SigningCertificateProperty, ValidationFailureLevels.Accepted);
            policy.Validation.SigningCertificateProperty = ValidationRequirementLevels.Ignore;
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
            policy.DigestAlgorithms.AddRange(Constants.AllDigestAlgorithms);
            policy.SignatureAlgorithms.AddRange(Constants.AllSignatureAlgorithms);
        }
        if (IsCodSpec.HasValue) {
            if (IsCodSpec.Value) {
                // Only true applies this profile; false acts like null and changes nothing.
                // Transformations are reset so that enveloped-signature is the only one.
                policy.Generation.XmlTransformations.Clear();
                policy.Generation.XmlTransformations.Add(XmlTransformation.EnvelopedSignature);
                policy.Generation.OmitSignatureElementIds = true;

                // Key info then carries the key value and a single certificate in X509Data,
                // described only by its SKI field.
                policy.Generation.IncludeKeyValue = true;
                policy.Generation.X509DataCertificates = InclusionLevel.One;
                policy.Generation.X509DataFields = X509DataFields.SKI;
            }
        }
        if (PreferredDigestAlgorithm != null) {
            SignatureAlgorithm preferredSigAlg;
            // Maps the digest to its RSA signature pairing, for example SHA256 to SHA256WithRSA;
            // the choice never depends on the certificate's key.
            if (PreferredDigestAlgorithm == DigestAlgorithm.MD5) {
                preferredSigAlg = SignatureAlgorithm.MD5WithRSA;
            } else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA1) {
                preferredSigAlg = SignatureAlgorithm.SHA1WithRSA;
            } else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA256) {
                preferredSigAlg = SignatureAlgorithm.SHA256WithRSA;
            } else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA384) {
                preferredSigAlg = SignatureAlgorithm.SHA384WithRSA;
            } else if (PreferredDigestAlgorithm == DigestAlgorithm.SHA512) {
                preferredSigAlg = SignatureAlgorithm.SHA512WithRSA;
            } else {
                // Any digest outside the five listed ends GetPolicy here.
                throw new NotSupportedException();
            }
            // Remove then Insert at 0 moves the algorithm to the front, or adds it there if it was
            // absent, for example [SHA1WithRSA, SHA256WithRSA] with SHA256 becomes [SHA256WithRSA,
            // SHA1WithRSA].
            policy.SignatureAlgorithms.Remove(preferredSigAlg);
            policy.SignatureAlgorithms.Insert(0, preferredSigAlg);

            // The digest list gets the same move-to-front treatment.
            policy.DigestAlgorithms.Remove(PreferredDigestAlgorithm);
            policy.DigestAlgorithms.Insert(0, PreferredDigestAlgorithm);
        }
        return policy;
    }
}

/// <summary>
/// Wraps a mapper that picks XML policies from the signature rather than from a certificate. Of the
/// overrides, it applies only the trust arbitrator.
/// </summary>
public class XmlPolicyValidationWrapper(IXmlPolicyMapperBySignature underlyingMapper)
: IXmlPolicyMapperBySignature
{
    public SubscriptionTrustArbitrator? TrustArbitrator { get; set; }

    public XmlPolicySpec GetPolicy(XmlSignature signature)
    {
        XmlPolicySpec? policy = underlyingMapper.GetPolicy(signature);
        if (TrustArbitrator != null)
        {
            policy.ClearTrustArbitrators(explicitTrust: false);
            policy.AddTrustArbitrator(TrustArbitrator);
        }
        return policy;
    }
}
