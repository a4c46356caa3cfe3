/*
 * Chooses the XML signature validation policy for a signature. A signature without a policy
 * identifier goes to the optional default mapper, keyed by its signing certificate. Otherwise the
 * acceptable-policies catalog resolves it, and the default takes over when the catalog rejects the
 * policy.
 */
using Melsano.Pki;
using Melsano.Pki.Xml;

namespace Melsano.TelreTo.Site.Classes;

public class XmlPolicyCatalog : IXmlPolicyMapperBySignature
{
    private readonly XmlAcceptablePoliciesCatalog explicitPolicies;
    private readonly IXmlPolicyMapper defaultPolicy;

    public XmlPolicyCatalog(IEnumerable<XmlPolicySpec> explicitPolicies, IXmlPolicyMapper? defaultPolicy = null) {
        this.explicitPolicies = new XmlAcceptablePoliciesCatalog(explicitPolicies);
        this.defaultPolicy = defaultPolicy;
    }

    public XmlPolicySpec GetPolicy(XmlSignature signerInfo) {
        // A null PolicyIdentifier and a null or empty SigPolicyId are all treated as having no
        // explicit policy.
        if (string.IsNullOrEmpty(signerInfo.PolicyIdentifier?.SigPolicyId)) {
            if (defaultPolicy == null) {
                throw new UnacceptableSignaturePolicyException("The signature of " + signerInfo.SigningCertificate.SubjectDisplayName +
                    " has no explicit signature policy and a default validation policy was not specified");
            }
            return defaultPolicy.GetPolicy(signerInfo.SigningCertificate);
        }
        try {
            return explicitPolicies.GetPolicy(signerInfo);
        }
        catch (UnacceptableSignaturePolicyException) when (defaultPolicy != null) {
            return defaultPolicy.GetPolicy(signerInfo.SigningCertificate);
        }
    }
}
