using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Contains common PAdES signature policies for signature validation.
	/// </summary>
	public static class PadesPoliciesForValidation {
		/// <summary>
		/// Gets a PAdES policy mapper to accept PAdES-BES signatures with a trust arbitrator.
		/// </summary>
		/// <param name="trustArbitrator">The optional trust arbitrator.
		/// If a trust arbitrator is not specified, only signatures from certificates that are already trusted are accepted.</param>
		/// <returns>A PAdES policy mapper to accept PAdES-BES signatures.</returns>
		public static IPadesPolicyMapperBySignerInfo GetPadesBasic(ITrustArbitrator trustArbitrator = null) {
			// The same static mapper as in generation, typed here for lookup by signer info.
			return new PadesStaticPolicyMapper(PadesPolicySpec.GetBasic(trustArbitrator));
		}

		/// <summary>
		/// Gets a PAdES policy mapper to accept PAdES signatures with signer certificate protection.
		/// </summary>
		/// <param name="trustArbitrator">The optional trust arbitrator.
		/// If a trust arbitrator is not specified, only signatures from certificates that are already trusted are accepted.</param>
		/// <returns>A PAdES policy mapper to accept PAdES signatures.</returns>
		public static IPadesPolicyMapperBySignerInfo GetPadesWithSignerCertificateProtection(ITrustArbitrator trustArbitrator = null) {
			return new PadesStaticPolicyMapper(PadesPolicySpec.GetPadesT(trustArbitrator));
		}

		/// <summary>
		/// Gets PAdES policy mapper to accept PKI Brazil ADR-PAdES signatures.
		/// </summary>
		/// <returns>A PAdES policy mapper to accept PKI Brazil ADR-PAdES signatures.</returns>
		public static IPadesPolicyMapperBySignerInfo GetPkiBrazil() {
			// Accepts every listed version of the four ADR families, so signatures made under
			// older versions still validate. Duplicate OIDs in this list would throw when the
			// catalog is built.
			var adrPolicies = new PadesAcceptablePoliciesCatalog(new List<PadesPolicySpec> {
				// ADR-PAdES policies
				PadesPolicySpec.PkiBrazil.GetAdrBasicaV10(),
				PadesPolicySpec.PkiBrazil.GetAdrBasicaV11(),
				PadesPolicySpec.PkiBrazil.GetAdrBasicaV12(),
				PadesPolicySpec.PkiBrazil.GetAdrBasicaV13(),
				PadesPolicySpec.PkiBrazil.GetAdrTempoV10(),
				PadesPolicySpec.PkiBrazil.GetAdrTempoV11(),
				PadesPolicySpec.PkiBrazil.GetAdrTempoV12(),
				PadesPolicySpec.PkiBrazil.GetAdrTempoV13(),
				PadesPolicySpec.PkiBrazil.GetAdrCompletaV10(),
				PadesPolicySpec.PkiBrazil.GetAdrCompletaV11(),
				PadesPolicySpec.PkiBrazil.GetAdrCompletaV12(),
				PadesPolicySpec.PkiBrazil.GetAdrCompletaV13(),
				PadesPolicySpec.PkiBrazil.GetAdrCompletaV14(),
				PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV10(),
				PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV11(),
				PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV12(),
				PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV13(),
				PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV14(),
			});
			// Document timestamps carry no policy OID, so they are checked against ADR-PAdES-C
			// v1.2 instead of being rejected.
			adrPolicies.DefaultDocumentTimestampPolicy = new PadesStaticPolicyMapper(PadesPolicySpec.PkiBrazil.GetAdrCompletaV12());
			return adrPolicies;
		}

		/// <summary>
		/// Gets PAdES policy mapper to accept PKI Brazil signatures with signer certificate protection.
		/// </summary>
		/// <returns>A PAdES policy mapper to accept PKI Brazil signatures.</returns>
		public static IPadesPolicyMapperBySignerInfo GetPkiBrazilWithSignerCertificateProtection() {
			// Leaves out the Basica policies, so only the Tempo, Completa and Arquivamento
			// versions are accepted.
			var adrPolicies = new PadesAcceptablePoliciesCatalog(new List<PadesPolicySpec> {
				// ADR-PAdES policies
				PadesPolicySpec.PkiBrazil.GetAdrTempoV10(),
				PadesPolicySpec.PkiBrazil.GetAdrTempoV11(),
				PadesPolicySpec.PkiBrazil.GetAdrTempoV12(),
				PadesPolicySpec.PkiBrazil.GetAdrTempoV13(),
				PadesPolicySpec.PkiBrazil.GetAdrCompletaV10(),
				PadesPolicySpec.PkiBrazil.GetAdrCompletaV11(),
				PadesPolicySpec.PkiBrazil.GetAdrCompletaV12(),
				PadesPolicySpec.PkiBrazil.GetAdrCompletaV13(),
				PadesPolicySpec.PkiBrazil.GetAdrCompletaV14(),
				PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV10(),
				PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV11(),
				PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV12(),
				PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV13(),
				PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV14(),
			});
			adrPolicies.DefaultDocumentTimestampPolicy = new PadesStaticPolicyMapper(PadesPolicySpec.PkiBrazil.GetAdrCompletaV12());
			return adrPolicies;
		}
	}
}
