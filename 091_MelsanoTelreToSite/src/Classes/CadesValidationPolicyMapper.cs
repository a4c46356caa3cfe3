/*
 * Picks the CAdES policy used to validate each signer. Signers with no policy or an implicit one
 * go to the default mapper, which is keyed by their signing certificate. Signers naming an
 * explicit policy are looked up in a catalog of acceptable policies; they fall back to the default
 * mapper only when the catalog rejects them and a default exists. Each setter replaces its state
 * wholesale, building policies with the trust arbitrator and options given at that moment. A new
 * instance has an empty catalog and no default, so every signer is rejected until a setter is
 * called.
 */
namespace Melsano.TelreTo.Site.Classes
{
    using Melsano.Pki.Cades;
    using System.Collections.Generic;
    using System.Linq;

    public class CadesValidationPolicyMapper : Melsano.Pki.Cades.ICadesPolicyMapperBySignerInfo, ITelreToPolicyMapper
    {
        private ICadesPolicyMapper defaultPolicy;
        private CadesAcceptablePoliciesCatalog explicitPolicyCatalog;

        public CadesValidationPolicyMapper()
        {
            // A null list gives an empty catalog, the same state SetExplicitPolicies restores when
            // passed null.
            this.explicitPolicyCatalog = new CadesAcceptablePoliciesCatalog(null);
        }

        public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo)
        {
            if (signerInfo.SignaturePolicy == null || signerInfo.SignaturePolicy.IsImplicit)
            {
                if (this.defaultPolicy == null)
                {
                    throw new Pki.UnacceptableSignaturePolicyException($"The signature of {signerInfo.SigningCertificate.SubjectDisplayName} has no explicit signature policy and a default validation policy was not specified");
                }
                return this.defaultPolicy.GetPolicy(signerInfo.SigningCertificate);
            } else
            {
                try
                {
                    return this.explicitPolicyCatalog.GetPolicy(signerInfo);
                }
                catch (Pki.UnacceptableSignaturePolicyException) when (this.defaultPolicy != null)
                {
                    // The filter lets the rejection propagate when no default is set; with a
                    // default, an unlisted explicit policy is validated under the default instead.
                    return this.defaultPolicy.GetPolicy(signerInfo.SigningCertificate);
                }
            }
        }

        public void SetDefaultPolicy(SignaturePolicy policy, Melsano.Pki.ITrustArbitrator trustArbitrator, PolicyOptions options)
        {
            if (policy == null)
            {
                this.defaultPolicy = null;
            }
            else
            {
                this.defaultPolicy = policy.GetCadesPolicy(trustArbitrator, options);
            }
        }

        public void SetExplicitPolicies(IEnumerable<SignaturePolicy> policies, Melsano.Pki.ITrustArbitrator trustArbitrator, PolicyOptions options)
        {
            if (policies == null)
            {
                this.explicitPolicyCatalog = new CadesAcceptablePoliciesCatalog(null);
            }
            else
            {
                // Each SignaturePolicy may yield several CAdES specs, and SelectMany flattens them
                // into one sequence for the catalog.
                var policyList = policies.SelectMany(p => p.GetCadesPolicyForValidation(trustArbitrator, options));
                this.explicitPolicyCatalog = new CadesAcceptablePoliciesCatalog(policyList);
            }
        }
    }
}
