/*
 * Turns a requested PAdES policy into a PadesPolicySpec for a signing certificate, with the
 * caller's trust arbitrator attached. Three policies are known: Basic, BrazilAdrBasica, and a
 * legacy profile built by getDaltalinLegacy. Any other value throws CommandInvalidParameter.
 */
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.WebPKI.API.Models;

namespace Melsano.WebPKI.API.PKI {
	/// <summary>
	/// Maps the WebPKI API PadesPolicies to .NET PadesPolicySpec and uses the information available at certificate + trust arbitrator to create a
	/// complete policy
	/// </summary>
	internal class WebPkiPadesPolicyMapper : IPadesPolicyMapper {
		private ITrustArbitrator trustArbitrator;
		private PadesPolicies policy;
		private bool clearPolicyArbitrators;

		public WebPkiPadesPolicyMapper(PadesPolicies policy,ITrustArbitrator trustArbitrator, bool clearPolicyArbitrators) {
			this.clearPolicyArbitrators = clearPolicyArbitrators;
			this.policy = policy;
			this.trustArbitrator = trustArbitrator;
		}

		public PadesPolicySpec GetPolicy(PKCertificate certificate) {
			PadesPolicySpec spec = null;
			switch (policy) {
				case PadesPolicies.Basic:
					spec = PadesPolicySpec.GetBasic(trustArbitrator);
					break;
				case PadesPolicies.BrazilAdrBasica:
					spec = PadesPoliciesForGeneration.GetPkiBrazilAdrBasica().GetPolicy(certificate);
					spec.AddTrustArbitrator(trustArbitrator, false);
					break;
				case PadesPolicies.DaltalinLegacy:
					spec = getDaltalinLegacy(trustArbitrator);
					break;
				default:
					throw new WebPkiException("Unknown policy " + policy.ToString(), ErrorCodes.CommandInvalidParameter);
			}

			// When set, this runs for every policy, including the legacy profile built with a
			// linked arbitrator. It calls ClearTrustArbitrators with false, while the CAdES
			// mappers pass true to their clear method.
			if (clearPolicyArbitrators) {
				spec.ClearTrustArbitrators(false);
				spec.AddTrustArbitrator(trustArbitrator, false);
			}

			return spec;
		}

		/// <summary>
		/// The linked arbitrator puts the PkiBrazil arbitrator first and the caller's arbitrator
		/// second. The resulting basic spec stops validating the CMS signing-time and
		/// signing-certificate attributes. It also accepts SHA1 digests and SHA1 with RSA or DSA
		/// signatures.
		/// </summary>
		private PadesPolicySpec getDaltalinLegacy(ITrustArbitrator trustArbitrator) {
			LinkedTrustArbitrator linked = new LinkedTrustArbitrator();
			linked.Add(TrustArbitrators.PkiBrazil);
			linked.Add(trustArbitrator);

			PadesPolicySpec spec = PadesPolicySpec.GetBasic(linked);
			spec.SignerSpecs.AttributeValidation.CmsSigningTime = ValidationRequirementLevels.Disabled;
			spec.SignerSpecs.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.Disabled;
			spec.DigestAlgorithms.Add(DigestAlgorithm.SHA1);
			spec.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithRSA);
			spec.SignatureAlgorithms.Add(SignatureAlgorithm.SHA1WithDSA);
			return spec;
		}
	}
}
