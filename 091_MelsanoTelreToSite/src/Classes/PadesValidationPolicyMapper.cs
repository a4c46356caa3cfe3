/*
 * Picks the PAdES validation policy for each signer. Signers with no explicit policy get the
 * default mapper. Explicit policies are looked up in a catalog and fall back to the default when
 * the catalog rejects them and a default is set. Both sources are rebuilt through the setters from
 * SignaturePolicy lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Melsano.Pki;
using Melsano.Pki.Pades;

namespace Melsano.TelreTo.Site.Classes {
	public class PadesValidationPolicyMapper : IPadesPolicyMapperBySignerInfo, ITelreToPolicyMapper {

		private IPadesPolicyMapper defaultPolicy;
		private IPadesPolicyMapperBySignerInfo explicitPolicyCatalog;

		public PadesValidationPolicyMapper() {
			// Starts with an empty catalog, so explicit policies are rejected until
			// SetExplicitPolicies is called.
			explicitPolicyCatalog = new PadesAcceptablePoliciesCatalog();
		}

		public PadesPolicySpec GetPolicy(PadesSignerInfo signerInfo) {
			// A missing policy and an implicit one are handled the same way.
			if (signerInfo.Signer.SignaturePolicy == null || signerInfo.Signer.SignaturePolicy.IsImplicit) {
				// no explicit signature policy
				if (defaultPolicy == null) {
					throw new UnacceptableSignaturePolicyException($"The signature of {signerInfo.Signer.SigningCertificate.SubjectDisplayName} has no explicit signature policy and a default validation policy was not specified");
				} else {
					return defaultPolicy.GetPolicy(signerInfo.Signer.SigningCertificate);
				}
			} else {
				// has explicit signature policy
				try {
					return explicitPolicyCatalog.GetPolicy(signerInfo);
				} catch (UnacceptableSignaturePolicyException) when (defaultPolicy != null) {
					return this.defaultPolicy.GetPolicy(signerInfo.Signer.SigningCertificate);
				}
			}
		}

		public void SetDefaultPolicy(SignaturePolicy policy, ITrustArbitrator trustArbitrator, PolicyOptions options) {
			if (policy == null) {
				// Passing null clears the default, so signers without an explicit policy then
				// throw.
				this.defaultPolicy = null;
				return;
			}
			this.defaultPolicy = SignaturePolicyMapping.GetPadesPolicy(policy, trustArbitrator, options, true);
		}

		public void SetExplicitPolicies(IEnumerable<SignaturePolicy> policies, ITrustArbitrator trustArbitrator, PolicyOptions options) {
			if (policies == null) {
				this.explicitPolicyCatalog = new PadesAcceptablePoliciesCatalog();
				return;
			}
			// One SignaturePolicy may yield several acceptable specs, and these are flattened into
			// one catalog.
			var policySpecs = policies.SelectMany(p => SignaturePolicyMapping.GetPadesAcceptableExplicitPolicies(p, trustArbitrator, options));
			this.explicitPolicyCatalog = new PadesAcceptablePoliciesCatalog(policySpecs);
		}
	}
}
