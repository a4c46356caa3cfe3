/*
 * Picks the XML validation policy for each signature. Signatures without a policy identifier use
 * the default mapper. Explicit policies go through a catalog and fall back to the default when the
 * catalog rejects them and a default exists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Melsano.Pki;
using Melsano.Pki.Xml;

namespace Melsano.TelreTo.Site.Classes {
	public class XmlValidationPolicyMapper : IXmlPolicyMapperBySignature, ITelreToPolicyMapper {

		private IXmlPolicyMapper defaultPolicy;
		private IXmlPolicyMapperBySignature explicitPolicyCatalog;

		public XmlValidationPolicyMapper() {
			// An empty catalog rejects every explicit policy until SetExplicitPolicies replaces
			// it.
			explicitPolicyCatalog = new XmlAcceptablePoliciesCatalog();
		}

		public XmlPolicySpec GetPolicy(XmlSignature signature) {
			// A present identifier with an empty SigPolicyId counts as having no explicit policy.
			if (signature.PolicyIdentifier == null || string.IsNullOrEmpty(signature.PolicyIdentifier.SigPolicyId)) {
				// no explicit signature policy
				if (defaultPolicy == null) {
					throw new UnacceptableSignaturePolicyException($"The signature of {signature.SigningCertificate.SubjectDisplayName} has no explicit signature policy and a default validation policy was not specified");
				} else {
					return defaultPolicy.GetPolicy(signature.SigningCertificate);
				}
			} else {
				// has explicit signature policy
				try {
					return explicitPolicyCatalog.GetPolicy(signature);
				} catch (UnacceptableSignaturePolicyException) when (defaultPolicy != null) {
					return this.defaultPolicy.GetPolicy(signature.SigningCertificate);
				}
			}
		}

		public void SetDefaultPolicy(SignaturePolicy policy, ITrustArbitrator trustArbitrator, PolicyOptions options) {
			if (policy == null) {
				// Null clears the default, so signatures without an explicit policy then throw.
				this.defaultPolicy = null;
				return;
			}
			this.defaultPolicy = SignaturePolicyMapping.GetXmlPolicy(policy, trustArbitrator, options);
		}

		public void SetExplicitPolicies(IEnumerable<SignaturePolicy> policies, ITrustArbitrator trustArbitrator, PolicyOptions options) {
			if (policies == null) {
				this.explicitPolicyCatalog = new XmlAcceptablePoliciesCatalog();
				return;
			}
			// Each policy may map to several acceptable specs, all merged into one catalog.
			var policySpecs = policies.SelectMany(p => SignaturePolicyMapping.GetXmlAcceptableExplicitPolicies(p, trustArbitrator, options));
			this.explicitPolicyCatalog = new XmlAcceptablePoliciesCatalog(policySpecs);
		}
	}
}
