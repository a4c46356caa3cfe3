/*
 * Chooses the PAdES validation policy for a signer, using the signer details nested in the signer
 * info. A missing or implicit signature policy uses the optional default mapper, keyed by the
 * signing certificate. An explicit policy is looked up in the acceptable-policies catalog, which
 * falls back to the default when it rejects the policy.
 */
using Melsano.Pki;
using Melsano.Pki.Pades;

namespace Melsano.TelreTo.Site.Classes;

public class PadesPolicyCatalog : IPadesPolicyMapperBySignerInfo
{
    private readonly PadesAcceptablePoliciesCatalog explicitPolicies;
    private readonly IPadesPolicyMapper defaultPolicy;

    public PadesPolicyCatalog(IEnumerable<PadesPolicySpec> explicitPolicies, IPadesPolicyMapper? defaultPolicy = null) {
        this.explicitPolicies = new PadesAcceptablePoliciesCatalog(explicitPolicies);
        this.defaultPolicy = defaultPolicy;
    }

    public PadesPolicySpec GetPolicy(PadesSignerInfo signerInfo) {
        // A null SignaturePolicy is treated as implicit through the `?? true`, so it also goes to
        // the default mapper.
        if (signerInfo.Signer.SignaturePolicy?.IsImplicit ?? true) {
            if (defaultPolicy == null) {
                throw new UnacceptableSignaturePolicyException("The signature of " + signerInfo.Signer.SigningCertificate.SubjectDisplayName +
                    " has no explicit signature policy and a default validation policy was not specified");
            }
            return defaultPolicy.GetPolicy(signerInfo.Signer.SigningCertificate);
        }
        try {
            return explicitPolicies.GetPolicy(signerInfo);
        }
        catch (UnacceptableSignaturePolicyException) when (defaultPolicy != null) {
            return defaultPolicy.GetPolicy(signerInfo.Signer.SigningCertificate);
        }
    }
}
