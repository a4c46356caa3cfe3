namespace Melsano.Pki.Pades {
	/// <summary>
	/// Contains common PAdES signature policies for signature generation.
	/// </summary>
	public static class PadesPoliciesForGeneration {
		/// <summary>
		/// Gets a policy mapper to generate PAdES-BES signatures.
		/// </summary>
		/// <param name="trustArbitrator">The optional trust arbitrator to use to trust the signer's certificate.
		/// If a trust arbitrator is not specified, the signer certificate must be trusted.</param>
		/// <returns>A policy mapper to generate PAdES-BES signatures.</returns>
		public static IPadesPolicyMapper GetPadesBasic(ITrustArbitrator trustArbitrator = null) {
			// One fixed policy for every signer; with a null arbitrator the signer certificate
			// must already be trusted.
			return new PadesStaticPolicyMapper(PadesPolicySpec.GetBasic(trustArbitrator));
		}

		/// <summary>
		/// Gets a policy mapper to generate PAdES-T signatures.
		/// </summary>
		/// <param name="trustArbitrator">The optional trust arbitrator to use to trust the signer's certificate.
		/// If a trust arbitrator is not specified, the signer certificate must be trusted.</param>
		/// <returns>A policy mapper to generate PAdES-T signatures.</returns>
		public static IPadesPolicyMapper GetPadesT(ITrustArbitrator trustArbitrator = null) {
			return new PadesStaticPolicyMapper(PadesPolicySpec.GetPadesT(trustArbitrator));
		}

		/// <summary>
		/// Gets a mapper to generate PKI Brazil ADR-PAdES-Básica signatures.
		/// </summary>
		/// <returns>A mapper to generate PKI Brazil ADR-PAdES-Básica signatures.</returns>
		public static IPadesPolicyMapper GetPkiBrazilAdrBasica() {
			// Each call returns a new mapper that yields a single fixed PKI Brazil policy version,
			// regardless of the certificate.
			return new BrazilAdrBasicaPolicyMapper();
		}

		/// <summary>
		/// Gets a mapper to generate PKI Brazil ADR-PAdES-T signatures.
		/// </summary>
		/// <returns>A mapper to generate PKI Brazil ADR-PAdES-T signatures.</returns>
		public static IPadesPolicyMapper GetPkiBrazilAdrTempo() {
			return new BrazilAdrTempoPolicyMapper();
		}

		/// <summary>
		/// Gets a mapper to generate PKI Brazil ADR-PAdES-C signatures.
		/// </summary>
		/// <returns>A mapper to generate PKI Brazil ADR-PAdES-C signatures.</returns>
		public static IPadesPolicyMapper GetPkiBrazilAdrCompleta() {
			return new BrazilAdrCompletaPolicyMapper();
		}

		/// <summary>
		/// Gets a mapper to generate PKI Brazil ADR-PAdES-A signatures.
		/// </summary>
		/// <returns>A mapper to generate PKI Brazil ADR-PAdES-A signatures.</returns>
		public static IPadesPolicyMapper GetPkiBrazilAdrArquivamento() {
			return new BrazilAdrArquivamentoPolicyMapper();
		}
	}
}
