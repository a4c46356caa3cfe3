/*
 * Chooses the CAdES validation policy for one signer. A signer with a missing or implicit
 * signature policy goes to the optional default mapper, keyed by its signing certificate. A signer
 * with an explicit policy is looked up in the acceptable-policies catalog, and falls back to the
 * default when the catalog rejects it.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;

namespace Melsano.TelreTo.Site.Classes;

public class CadesPolicyCatalog : ICadesPolicyMapperBySignerInfo
{
    private readonly CadesAcceptablePoliciesCatalog explicitPolicies;
    private readonly ICadesPolicyMapper defaultPolicy;

    public CadesPolicyCatalog(IEnumerable<CadesPolicySpec> explicitPolicies, ICadesPolicyMapper? defaultPolicy = null) {
        this.explicitPolicies = new CadesAcceptablePoliciesCatalog(explicitPolicies);
        this.defaultPolicy = defaultPolicy;
    }

    public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo) {
        // A null SignaturePolicy is treated as implicit through the `?? true`, so it also takes
        // the default path.
        if (signerInfo.SignaturePolicy?.IsImplicit ?? true) {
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
