using Melsano.Pki.Stores;

namespace Melsano.Pki.Pades {
	#region Standard implementations

    #region Brazilian policies

	/// <summary>
	/// Determines the ICP-Brasil PAdES ADR-ARQUIVAMENTO policy (v1.2).
	/// </summary>
	class BrazilAdrArquivamentoPolicyMapper : IPadesPolicyMapper {
		/// <summary>
		/// This always returns the ADR-ARQUIVAMENTO v1.2 spec. The signer certificate is not read.
		/// </summary>
		public PadesPolicySpec GetPolicy(PKCertificate signerCert) {
			return PadesPolicySpec.PkiBrazil.GetAdrArquivamentoV12();
		}
	}

	/// <summary>
	/// Determines the ICP-Brasil PAdES ADR-BASICA policy (v1.0).
	/// </summary>
	class BrazilAdrBasicaPolicyMapper : IPadesPolicyMapper {
		/// <summary>
		/// Like the mapper above, this ignores the signer certificate and always returns the
		/// ADR-BASICA v1.0 spec.
		/// </summary>
		public PadesPolicySpec GetPolicy(PKCertificate signerCert) {
			return PadesPolicySpec.PkiBrazil.GetAdrBasicaV10();
		}
	}

	#endregion

	#endregion
}
