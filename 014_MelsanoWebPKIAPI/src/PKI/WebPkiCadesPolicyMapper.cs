/*
 * Turns a requested CAdES policy value into a ready CadesPolicySpec for one signing certificate
 * and wires in the caller's trust arbitrator. The constructor fixes the policy, the arbitrator,
 * whether existing arbitrators are replaced, and whether the spec is for generating (the default)
 * or validating. GetPolicy then applies those choices. The signer-info mapper reuses this class
 * with generation turned off.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.WebPKI.API.Models;

namespace Melsano.WebPKI.API.PKI {
	/// <summary>
	/// Maps the WebPKI API CadesPolicies to .NET CadesPolicySpec and uses the information available at certificate + trust arbitrator to create a
	/// complete policy
	/// </summary>
	internal class WebPkiCadesPolicyMapper : ICadesPolicyMapper {
		private Melsano.Pki.ITrustArbitrator trustArbitrator;
		private CadesPolicies policy;
		private bool clearPolicyArbitrators;
        private bool generation = true;

        public WebPkiCadesPolicyMapper(CadesPolicies policy, Melsano.Pki.ITrustArbitrator trustArbitrator, bool clearPolicyArbitrators, bool generation = true)
        {
            this.clearPolicyArbitrators = clearPolicyArbitrators;
            this.policy = policy;
            this.trustArbitrator = trustArbitrator;
            this.generation = generation;
		}

		public CadesPolicySpec GetPolicy(PKCertificate certificate) {
			CadesPolicySpec spec = null;

			// When generating, CadesT and the Brazilian ADR levels above Basica are refused with
			// CommandNotSupported before any spec is built. With generation off, they fall through
			// to the switch below.
			if (generation) {
				switch (policy) {
                    case CadesPolicies.CadesT:
                    case CadesPolicies.BrazilAdrTempo:
                    case CadesPolicies.BrazilAdrValidacao:
                    case CadesPolicies.BrazilAdrCompleta:
                    case CadesPolicies.BrazilAdrArquivamento:
                        throw new WebPkiException(string.Format("The policy {0} is not supported for generating signature", policy.ToString()), ErrorCodes.CommandNotSupported);
                }
            }

			switch (policy) {
				// Cms starts from CAdES-BES but stops validating the signing-certificate
				// attribute. It still adds signing time, and it sets the Stop failure level for
				// certificate, CRL and OCSP items.
				case CadesPolicies.Cms:
                    spec = CadesPolicySpec.GetCadesBes(trustArbitrator);
                    spec.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.Disabled;
                    spec.AttributeGeneration.IncludeSigningTime = true;
					spec.SetFailureLevel(ValidationItemTypes.Pkc | ValidationItemTypes.CertificateRevocationList | ValidationItemTypes.OcspResponse, ValidationFailureLevels.Stop);
					break;
				case CadesPolicies.CadesBes:
					spec = CadesPolicySpec.GetCadesBes(trustArbitrator);
					spec.AttributeGeneration.IncludeSigningTime = true;
					break;
				case CadesPolicies.CadesT:
					spec = CadesPolicySpec.GetCadesT(trustArbitrator);
					break;
				// Brazilian ADR specs are built from the certificate alone, so the caller's
				// arbitrator is added afterwards. The BES and T specs above receive it when they
				// are created.
				case CadesPolicies.BrazilAdrBasica:
					spec = CadesPoliciesForGeneration.GetPkiBrazilAdrBasica().GetPolicy(certificate);
					spec.AddTrustArbitrator(trustArbitrator, false);
					break;
                case CadesPolicies.BrazilAdrTempo:
                    spec = CadesPoliciesForGeneration.GetPkiBrazilAdrTempo().GetPolicy(certificate);
                    spec.AddTrustArbitrator(trustArbitrator, false);
                    break;
                case CadesPolicies.BrazilAdrValidacao:
                    spec = CadesPoliciesForGeneration.GetPkiBrazilAdrValidacao().GetPolicy(certificate);
                    spec.AddTrustArbitrator(trustArbitrator, false);
                    break;
                case CadesPolicies.BrazilAdrCompleta:
                    spec = CadesPoliciesForGeneration.GetPkiBrazilAdrCompleta().GetPolicy(certificate);
                    spec.AddTrustArbitrator(trustArbitrator, false);
                    break;
                case CadesPolicies.BrazilAdrArquivamento:
                    spec = CadesPoliciesForGeneration.GetPkiBrazilAdrArquivamento().GetPolicy(certificate);
                    spec.AddTrustArbitrator(trustArbitrator, false);
                    break;
                // Any value not listed here, including one cast from an out-of-range number, fails
                // with CommandInvalidParameter.
                default:
					throw new WebPkiException("Unknown policy " + policy.ToString(), ErrorCodes.CommandInvalidParameter);
			}

			// When set, the spec's arbitrators are cleared and the caller's arbitrator is added
			// again, so even a policy that received it at creation still has it after the clear.
			if (clearPolicyArbitrators) {
				spec.ClearTrustArbitrator(true);
				spec.AddTrustArbitrator(trustArbitrator, false);
			}

			return spec;
		}
	}
}
